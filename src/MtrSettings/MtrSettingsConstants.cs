namespace LensControlService.MtrSettings;

public class MtrSettingsConstants
{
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
    public const string E70DevicePid = "92a1";
    public const string EnableSnapshotKey = "EnableSnapshot";
}
