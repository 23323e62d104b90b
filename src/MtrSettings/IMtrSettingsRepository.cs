/*
 * Reads and writes the machine values behind each option: plugin flags, audio service state,
 * installed versions and the user display name; each setter returns whether the value was stored.
 */
namespace LensControlService.MtrSettings;

public interface IMtrSettingsRepository
{
    bool GetCameraControlEnabled();
    bool SetCameraControlEnabled(bool enabled);
    bool GetSnapshotEnabled();
    bool SetSnapshotEnabled(bool enabled);
    bool GetAudioServiceEnabled();
    bool SetAudioServiceEnabled(bool enabled);
    bool GetAudioServiceConfigured();
    bool GetAudioServiceRunning();
    bool SetAudioServiceRunning(bool running);
    AudioServiceSettingStatus GetAudioServiceStatus();
    string GetInstalledHPCCVersion();
    string GetHPCCInstallLocation();
    string GetInstalledAudioServiceVersion();
    string GetMTRUserDisplayName();
}
