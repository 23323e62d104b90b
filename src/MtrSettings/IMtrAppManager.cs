/*
 * Controls the HPCC plugin process and the audio service's state from settings, session starts and
 * the observed service status; Stop ends the plugin.
 */
using System.Collections.Immutable;
using LensControlService.PolyDeviceApi;

namespace LensControlService.MtrSettings;

public interface IMtrAppManager
{
    void Initialize(IImmutableList<Setting> settings);
    void SessionStarted();
    void AppSettingsChanged(string settingName, object value);
    void RestartHPCC();
    void HandleAudioServiceEnabled(bool enabled);
    void HandleAudioServiceStatus(bool enabled, bool osServiceEnabled, bool serviceRunning);
    void Stop();
}
