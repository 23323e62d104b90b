/*
 * Contract of a message bus: named subscriptions, and messages delivered by type.
 */
namespace LensControlService.Events;

public interface IBus
{
    Subscription Subscribe(string name);

    void Publish<T>(T message) where T : notnull;
}
