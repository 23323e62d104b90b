/*
 * Maps named MTR settings to getter and setter delegates over the settings repository and serves
 * them by name. The constructor fills two concurrent tables, one of getters and one of setters,
 * and a name with a getter but no setter is reported read-only. Reads build a Setting record from
 * repository values and stamp its Name and ReadOnly flag. Writes parse the raw value as a bool,
 * pass it to the matching repository setter and return that setter's success flag. Unknown names
 * throw ArgumentException in both directions.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using LensControlService.PolyDeviceApi;
using Microsoft.Extensions.Logging;

namespace LensControlService.MtrSettings;

public class MtrSettingsManager : ISettingsManager
{
    private readonly ILogger<MtrSettingsManager> logger;
    private readonly IMtrSettingsRepository repository;
    /// <summary>
    /// Getter table; its keys are exactly the names that GetMtrSettings returns.
    /// </summary>
    private readonly ConcurrentDictionary<string, Func<Setting>> mtrGetSettings = new();
    /// <summary>
    /// Setter table; a name's presence here is what makes a setting writable.
    /// </summary>
    private readonly ConcurrentDictionary<string, Func<object?, bool>> mtrSetSettings = new();

    public MtrSettingsManager(ILogger<MtrSettingsManager> logger, IMtrSettingsRepository repository)
    {
        this.logger = logger;
        this.repository = repository;
        RegisterMtrSetting(MtrSettingsConstants.SettingCameraControl, GetCameraControlEnabled, HandleCameraControlSetting);
        RegisterMtrSetting(MtrSettingsConstants.SettingHPCCInstalledVersion, GetHpccInstalledVersion, null);
        RegisterMtrSetting(MtrSettingsConstants.SettingMTRUserDisplayName, GetMTRUserDisplayName, null);
        RegisterMtrSetting(MtrSettingsConstants.SettingAudioServiceVersion, GetAudioServiceVersion, null);
        // AudioServiceRunning really shouldn't ever be "set" - it is an actual state, but it must have a consistent setting type
        RegisterMtrSetting(MtrSettingsConstants.SettingAudioServiceRunning, GetAudioServiceRunning, HandleAudioServiceRunning);
        RegisterMtrSetting(MtrSettingsConstants.SettingAudioServiceEnabled, GetAudioServiceEnabled, HandleAudioServiceEnabled);
        // AudioServiceEnabled and AudioServiceEnabledPreference share one setter, so writing
        // either stores the same repository value, while their getters differ.
        RegisterMtrSetting(MtrSettingsConstants.SettingAudioServiceEnabledPreference, GetAudioServiceEnabledPreference, HandleAudioServiceEnabled);
        // No setter is registered, so AudioServiceConfigured is read-only to clients.
        RegisterMtrSetting(MtrSettingsConstants.SettingAudioServiceConfigured, GetAudioServiceConfigured, null);
        RegisterMtrSetting(MtrSettingsConstants.SettingSnapshotEnabledControl, GetSnapshotEnabled, HandleSnapshotEnabledSetting);
    }

    private void RegisterMtrSetting(string settingName, Func<Setting>? mtrGetSettingFn, Func<object?, bool>? mtrSetSettingFn)
    {
        if (mtrGetSettingFn != null)
        {
            // TryAdd keeps the first registration, so registering a name twice leaves the original
            // delegate in place; a null getter leaves the name out of GetMtrSettings.
            mtrGetSettings.TryAdd(settingName, mtrGetSettingFn);
        }

        if (mtrSetSettingFn != null)
        {
            mtrSetSettings.TryAdd(settingName, mtrSetSettingFn);
        }
    }

    public bool ProcessMtrSettingsRequest(string settingName, object value)
    {
        logger.LogInformation("ProcessMtrSettingsRequest() {SettingName}", settingName);

        if (mtrSetSettings.TryGetValue(settingName, out var setting))
        {
            return setting(value);
        }
        // Both unknown names and read-only names end here, since only registered setters are in
        // the table.
        throw new ArgumentException($"ProcessSettingsRequest(): Setting {settingName} not supported");
    }

    public Setting GetMtrSetting(string settingName)
    {
        logger.LogInformation("GetMtrSetting() {Setting}", settingName);
        if (mtrGetSettings.TryGetValue(settingName, out var setting))
        {
            return FormatSetting(setting(), settingName);
        }
        throw new ArgumentException($"GetMtrSetting(): Setting {settingName} not supported");
    }

    private Setting FormatSetting(Setting baseSetting, string settingName)
    {
        // when returning the setting for the client, update the Meta.ReadOnly property to reflect whether this is a read-only (Getter-only) setting
        return baseSetting with {Name = settingName, Meta = baseSetting.Meta with {ReadOnly = !mtrSetSettings.ContainsKey(settingName)}};
    }

    /// <summary>
    /// Note the parameter order: enabled comes before visible here, but after it in StringSetting.
    /// </summary>
    private static Setting BoolSetting(bool valueBool, bool enabled = true, bool visible = true)
    {
        return new Setting
        {
            Meta = new BusListSettingsMetadata { Type = "bool", PossibleValues = ["true", "false"], Enabled = enabled, Visible = visible},
            ValueBool = valueBool,
            Value = valueBool
        };
    }

    private static Setting StringSetting(string valueString, bool visible = true, bool enabled = true)
    {
        return new Setting
        {
            Meta = new BusListSettingsMetadata { Type = "string", Visible = visible, Enabled = enabled},
            ValueString = valueString,
            Value = valueString
        };
    }

    private Setting GetCameraControlEnabled()
    {
        return BoolSetting(repository.GetCameraControlEnabled());
    }

    private Setting GetHpccInstalledVersion()
    {
        return StringSetting(repository.GetInstalledHPCCVersion());
    }

    private Setting GetAudioServiceVersion()
    {
        // When the repository reports a system that is not an MTR, the version is a null, hidden
        // and disabled string; the StringSetting argument order does not matter here because both
        // flags are false.
        return repository.GetAudioServiceStatus() == AudioServiceSettingStatus.AudioServiceNotMicrosoftTeamsRoom
            ? StringSetting(null, false, false) // not a teams room - the version setting is hidden and disabled
            : StringSetting(repository.GetInstalledAudioServiceVersion());
    }

    private Setting GetMTRUserDisplayName()
    {
        return StringSetting(repository.GetMTRUserDisplayName());
    }

    private Setting GetAudioServiceRunning()
    {
        return BoolSetting(repository.GetAudioServiceRunning());
    }

    private Setting GetAudioServiceEnabled()
    {
        // Only AudioServiceReady reads the stored enabled flag. NotConfigured substitutes the
        // running state, and NotInstalled and every other status report false with enabled false.
        return repository.GetAudioServiceStatus() switch
        {
            // valid settings to modify AudioServiceEnabled
            AudioServiceSettingStatus.AudioServiceReady => BoolSetting(repository.GetAudioServiceEnabled()),
            // Audio service is not installed - returned as false, disabled but visible
            AudioServiceSettingStatus.AudioServiceNotInstalled => BoolSetting(false, false, true),
            // Audio service not configured - report whether the service is running
            AudioServiceSettingStatus.AudioServiceNotConfigured => BoolSetting(repository.GetAudioServiceRunning()),
            // service is not ready
            _ => BoolSetting(false, false, false)
        };
    }

    private Setting GetAudioServiceEnabledPreference()
    {
        return BoolSetting(repository.GetAudioServiceEnabled());
    }

    private Setting GetAudioServiceConfigured()
    {
        return BoolSetting(repository.GetAudioServiceConfigured());
    }

    private Setting GetSnapshotEnabled()
    {
        return BoolSetting(repository.GetSnapshotEnabled());
    }

    private static bool ParseBoolInput(object? rawValue)
    {
        // Accepts a bool as is, or a string that bool.TryParse understands, which ignores case and
        // surrounding whitespace, so " True " gives true. Null, numbers such as 1 and strings like
        // "yes" throw ArgumentException.
        switch (rawValue)
        {
            case bool boolValue:
                return boolValue;
            case string stringValue when bool.TryParse(stringValue, out var boolResult):
                return boolResult;
            default:
                {
                    throw new ArgumentException($"Invalid value for boolean setting {rawValue}");
                }
        }
    }

    private bool HandleCameraControlSetting(object? rawValue)
    {
        var value = ParseBoolInput(rawValue);
        // Returns the repository's result, which ProcessMtrSettingsRequest passes back as the
        // request's success flag.
        return repository.SetCameraControlEnabled(value);
    }

    private bool HandleAudioServiceRunning(object? rawValue)
    {
        var value = ParseBoolInput(rawValue);
        return repository.SetAudioServiceRunning(value);
    }

    private bool HandleAudioServiceEnabled(object? rawValue)
    {
        var value = ParseBoolInput(rawValue);
        return repository.SetAudioServiceEnabled(value);
    }

    private bool HandleSnapshotEnabledSetting(object? rawValue)
    {
        var value = ParseBoolInput( rawValue );
        return repository.SetSnapshotEnabled( value );
    }

    public IImmutableList<Setting> GetMtrSettings()
    {
        // Each key goes through GetMtrSetting, so every entry is formatted and logged as a single
        // read would be. Order follows the concurrent dictionary's enumeration, which is not
        // guaranteed, and an exception from any getter aborts the whole list.
        return mtrGetSettings.Keys.Select(GetMtrSetting).ToImmutableList();
    }
}
