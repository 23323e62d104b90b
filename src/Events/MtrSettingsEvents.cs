/*
 * Request and reply messages for listing settings, reading one setting, updating one and asking
 * for a service restart; an update's reply gives success in Status or the reason in ErrorDesc.
 */
using System.Collections.Immutable;
using LensControlService.PolyDeviceApi;

namespace LensControlService.Events;

public record MtrSettingsRequested;

public record MtrSettingsRead
{
    public IImmutableList<Setting> Settings { get; init; } = [];
}

public record MtrSettingValueRequested
{
    public string Name { get; init; } = "";
}

public record MtrSettingValueRead
{
    public Setting Setting { get; init; } = new();
}

public record MtrSettingUpdateRequested
{
    public string Name { get; init; } = "";
    public object Value { get; init; } = "";
}

public record MtrSettingUpdated
{
    public string Name { get; init; } = "";
    public bool Status { get; init; }
    public string ErrorDesc { get; init; } = "";
}

public record MtrServiceRestartRequested;
