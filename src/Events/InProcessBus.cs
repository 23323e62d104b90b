/*
 * Delivers each published message synchronously, on the caller's thread, to every subscription
 * that holds a handler for its type, in the order the subscriptions were made.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;

namespace LensControlService.Events;

public sealed class InProcessBus : IBus
{
    private readonly ILogger<InProcessBus> logger;
    private readonly ConcurrentQueue<Subscription> subscriptions = new();

    public InProcessBus(ILogger<InProcessBus> logger)
    {
        this.logger = logger;
    }

    public Subscription Subscribe(string name)
    {
        var subscription = new Subscription(name, this);
        subscriptions.Enqueue(subscription);
        return subscription;
    }

    public void Publish<T>(T message) where T : notnull
    {
        foreach (var subscription in subscriptions)
        {
            try
            {
                // Lookup is by the static type T, not the runtime type, so a message typed as
                // object reaches only handlers registered for object.
                subscription.Handlers.GetValueOrDefault(typeof(T))?.Invoke(message);
            }
            catch (Exception ex)
            {
                // A failing handler is logged and skipped, and later subscriptions still get the
                // message.
                logger.LogError(ex, "{Subscription} failed to handle {Event}", subscription.Name, typeof(T).Name);
            }
        }
    }
}
