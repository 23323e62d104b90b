/*
 * Announces a user session logon, logoff or remote connection.
 */
namespace LensControlService.Events;

public enum SessionEventType
{
    Logon,
    Logoff,
    RemoteConnect
}

public record SessionEvent
{
    public SessionEventType SessionEventType { get; init; }
}
