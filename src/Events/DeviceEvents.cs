/*
 * Attach and detach messages for a device, each carrying its id and Pid, with non-null defaults.
 */
namespace LensControlService.Events;

public record DeviceData
{
    public string DeviceId { get; init; } = "";
    public string Pid { get; init; } = "";
}

public record DeviceAttached
{
    public DeviceData Properties { get; init; } = new();
}

public record DeviceDetached
{
    public DeviceData Properties { get; init; } = new();
}
