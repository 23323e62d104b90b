/*
 * Reads and writes machine-wide registry values: plugin flags stored as DWord 1 or 0 under
 * HPCCPluginRegistryKey, product versions and locations from uninstall entries found by display
 * name, and the logon user names. Only the audio service running flag is kept in memory instead.
 */
using Microsoft.Win32;
using static LensControlService.MtrSettings.MtrSettingsConstants;

namespace LensControlService.MtrSettings;

public class MtrSettingsRepository : IMtrSettingsRepository
{
    // as the audio service watcher last reported it
    private volatile bool audioServiceRunning;

    public bool GetCameraControlEnabled() => GetPluginFlag(EnableHPCCPluginKey);

    public bool SetCameraControlEnabled(bool enabled) => SetPluginFlag(EnableHPCCPluginKey, enabled);

    public bool GetSnapshotEnabled() => GetPluginFlag(EnableSnapshotKey);

    public bool SetSnapshotEnabled(bool enabled) => SetPluginFlag(EnableSnapshotKey, enabled);

    public bool GetAudioServiceEnabled() => GetPluginFlag(EnableAudioServiceKey);

    public bool SetAudioServiceEnabled(bool enabled) => SetPluginFlag(EnableAudioServiceKey, enabled);

    /// <summary>
    /// Configured means the value exists at all, so a stored 0 still counts as configured.
    /// </summary>
    public bool GetAudioServiceConfigured() => GetValue(HPCCPluginRegistryKey, EnableAudioServiceKey) != null;

    public bool GetAudioServiceRunning() => audioServiceRunning;

    public bool SetAudioServiceRunning(bool running)
    {
        audioServiceRunning = running;
        return true;
    }

    public AudioServiceSettingStatus GetAudioServiceStatus()
    {
        using var serviceKey = Registry.LocalMachine.OpenSubKey(AudioServiceRegistryKey);
        // Checked in order: a default user other than MTRUserName wins even when the service is
        // installed, then a missing service key, then configuration.
        return GetValue(WinlogonRegistryKey, DefaultUserNameKey) as string != MTRUserName ? AudioServiceSettingStatus.AudioServiceNotMicrosoftTeamsRoom
            : serviceKey == null ? AudioServiceSettingStatus.AudioServiceNotInstalled
            : GetAudioServiceConfigured() ? AudioServiceSettingStatus.AudioServiceReady
            : AudioServiceSettingStatus.AudioServiceNotConfigured;
    }

    public string GetInstalledHPCCVersion() => GetUninstallValue(HPCCInstallKeyDisplayName, DisplayVersionKey);

    public string GetHPCCInstallLocation() => GetUninstallValue(HPCCInstallKeyDisplayName, HPCCInstallLocationKey);

    public string GetInstalledAudioServiceVersion() => GetUninstallValue(AudioServiceInstallKeyDisplayName, DisplayVersionKey);

    /// <summary>
    /// Empty when the value is missing or not a string.
    /// </summary>
    public string GetMTRUserDisplayName() => GetValue(LogonUIRegistryKey, LastLoggedOnDisplayNameKey) as string ?? "";

    private static object? GetValue(string keyName, string valueName)
    {
        using var key = Registry.LocalMachine.OpenSubKey(keyName);
        return key?.GetValue(valueName);
    }

    /// <summary>
    /// Only an int value other than 0 is true; a missing value or a string such as "1" is false.
    /// </summary>
    private static bool GetPluginFlag(string valueName) => GetValue(HPCCPluginRegistryKey, valueName) is int value && value != 0;

    private static bool SetPluginFlag(string valueName, bool enabled)
    {
        using var key = Registry.LocalMachine.OpenSubKey(HPCCPluginRegistryKey, true);
        key?.SetValue(valueName, enabled ? 1 : 0, RegistryValueKind.DWord);
        // False when the plugin key does not exist, in which case nothing is written.
        return key != null;
    }

    // empty where the product has no uninstall entry
    private static string GetUninstallValue(string displayName, string valueName)
    {
        using var uninstallKey = Registry.LocalMachine.OpenSubKey(UninstallRegistryKey);
        // A missing uninstall key gives an empty loop, and the first entry whose DisplayName
        // matches decides, even when it lacks the value.
        foreach (var entryName in uninstallKey?.GetSubKeyNames() ?? [])
        {
            using var entry = uninstallKey!.OpenSubKey(entryName);
            if (entry?.GetValue(DisplayNameKey) as string == displayName)
            {
                return entry.GetValue(valueName) as string ?? "";
            }
        }
        return "";
    }
}
