/*
 * Base for hosted services that handle bus messages; the subscription exists from construction,
 * before the host starts.
 */
using LensControlService.Events;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace LensControlService.Utilities;

public abstract class EventHandlingBackgroundService : BackgroundService
{
    protected readonly ILogger logger;
    protected readonly Subscription subscription;

    protected EventHandlingBackgroundService(ILogger logger, string name, IBus eventBus)
    {
        this.logger = logger;
        subscription = eventBus.Subscribe(name);
    }

    protected abstract Task InitializeAsync(CancellationToken gracefulShutdownToken);

    protected abstract void Shutdown(CancellationToken ungracefulShutdownToken);

    protected override Task ExecuteAsync(CancellationToken stoppingToken) => InitializeAsync(stoppingToken);

    public override async Task StopAsync(CancellationToken cancellationToken)
    {
        // Base StopAsync cancels the stopping token and waits for InitializeAsync's task or the
        // given token, which Shutdown then gets and which fires when the host's stop time runs
        // out.
        await base.StopAsync(cancellationToken);
        Shutdown(cancellationToken);
    }
}
