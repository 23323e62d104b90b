/*
 * A named set of per-type handlers that a bus calls; registering a type again replaces its
 * handler, and Publish goes through the owning bus to every subscription with a handler for that
 * type.
 */
using System.Collections.Concurrent;

namespace LensControlService.Events;

public sealed class Subscription
{
    private readonly IBus bus;

    public Subscription(string name, IBus bus)
    {
        this.bus = bus;
        Name = name;
    }

    public string Name { get; }

    internal ConcurrentDictionary<Type, Action<object>> Handlers { get; } = new();

    public Subscription RegisterBlocking<T>(Action<T> handler)
    {
        Handlers[typeof(T)] = message => handler((T)message);
        return this;
    }

    public void Publish<T>(T message) where T : notnull => bus.Publish(message);
}
