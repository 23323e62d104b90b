/*
 * Lists, reads and updates settings by name; an update returns whether it succeeded.
 */
using System.Collections.Immutable;
using LensControlService.PolyDeviceApi;

namespace LensControlService.MtrSettings;

public interface ISettingsManager
{
    bool ProcessMtrSettingsRequest(string settingName, object value);

    Setting GetMtrSetting(string settingName);

    IImmutableList<Setting> GetMtrSettings();
}
