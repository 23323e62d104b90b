/*
 * Holds shared constants. These are the setting names that key the settings manager's getter and
 * setter tables and appear in bus messages, registry key paths and value names, Windows service
 * start values, the E70 product id and a polling interval.
 */
namespace LensControlService.MtrSettings;

public class MtrSettingsConstants
{
    /// <summary>
    /// Clients address camera control by the string RoomControlPlugin, which differs from this
    /// constant's identifier.
    /// </summary>
    public const string SettingCameraControl = "RoomControlPlugin";
    public const string SettingHPCCInstalledVersion = "HPCCInstalledVersion";
    public const string SettingMTRUserDisplayName = "MTRUserDisplayName";
    public const string SettingAudioServiceVersion = "AudioServiceVersion";
    public const string SettingAudioServiceEnabled = "AudioServiceEnabled";
    public const string SettingAudioServiceEnabledPreference = "AudioServiceEnabledPreference";
    public const string SettingAudioServiceRunning = "AudioServiceRunning";
    public const string SettingAudioServiceConfigured = "AudioServiceConfigured";
    public const string SettingSnapshotEnabledControl = "SnapshotEnabled";
    // IXVEVO.ConsoleControl.plugin registry setting key to enable/disable the plugin
    public const string EnableHPCCPluginKey = "EnableRoomControlPlugin";
    // IXVEVO.ConsoleControl.plugin install location registry key name
    public const string HPCCInstallLocationKey = "InstallLocation";
    // IXVEVO.ConsoleControl.plugin executable name
    public const string HPCCExecutableName = "IXVEVO.ConsoleControl.Plugin.exe";
    // IXVEVO console control MSI product DisplayName in registry
    public const string HPCCInstallKeyDisplayName = "IXVEVO Console Control";
    public const string EnableAudioServiceKey = "EnableAudioService";
    /// <summary>
    /// Compared with == against DeviceData.Pid, so the match is exact and case-sensitive; a Pid
    /// written in upper case would not count as an E70.
    /// </summary>
    public const string E70DevicePid = "92a1";
    public const string EnableSnapshotKey = "EnableSnapshot";
    // IXVEVO.ConsoleControl.plugin registry key holding the Enable* values
    public const string HPCCPluginRegistryKey = @"SOFTWARE\IXVEVO\ConsoleControl";
    /// <summary>
    /// Installed products register under subkeys of this path, each with the DisplayName and
    /// DisplayVersion values named below.
    /// </summary>
    public const string UninstallRegistryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
    public const string DisplayNameKey = "DisplayName";
    public const string DisplayVersionKey = "DisplayVersion";
    public const string AudioServiceInstallKeyDisplayName = "IXVEVO E70 Audio Service";
    // E70 audio service Windows service and its start types
    public const string AudioServiceName = "IXVEVOAudioService";
    /// <summary>
    /// Concatenated at compile time into the service's key under the Services tree, where the Start
    /// value holds the service start type.
    /// </summary>
    public const string AudioServiceRegistryKey = @"SYSTEM\CurrentControlSet\Services\" + AudioServiceName;
    public const string ServiceStartKey = "Start";
    /// <summary>
    /// Start value 2 is the standard automatic start type and 4 is the disabled one.
    /// </summary>
    public const int ServiceStartAutomatic = 2;
    public const int ServiceStartDisabled = 4;
    // a Teams Room logs on as Skype
    public const string WinlogonRegistryKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon";
    public const string DefaultUserNameKey = "DefaultUserName";
    public const string MTRUserName = "Skype";
    public const string LogonUIRegistryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication\LogonUI";
    public const string LastLoggedOnDisplayNameKey = "LastLoggedOnDisplayName";
    /// <summary>
    /// Expressed in milliseconds, so 500 means half a second between polls.
    /// </summary>
    public const int AudioServicePollIntervalMs = 500;
}
