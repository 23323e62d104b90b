/*
 * A setting as carried on the bus: name, metadata on type, allowed values and enabled, visible and
 * read-only state, and the value in typed and untyped forms.
 */
namespace LensControlService.PolyDeviceApi;

public record BusListSettingsMetadata
{
    public string Type { get; init; } = "";
    public string[] PossibleValues { get; init; } = [];
    public bool Enabled { get; init; }
    public bool Visible { get; init; }
    public bool ReadOnly { get; init; }
}

public record Setting
{
    public string Name { get; init; } = "";
    public BusListSettingsMetadata Meta { get; init; } = new();
    public bool? ValueBool { get; init; }
    public string? ValueString { get; init; }
    public object? Value { get; init; }
}
