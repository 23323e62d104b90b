/*
 * Builds the service host, with the bus and each settings component registered as one shared
 * instance, and runs it.
 */
using LensControlService.Events;
using LensControlService.MtrSettings;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace LensControlService;

public static class Program
{
    /// <summary>
    /// Kept apart from Main so the tests can build a host, subscribe on its bus, and start and stop
    /// it themselves.
    /// </summary>
    public static IHost BuildHost(string[] args)
    {
        var builder = Host.CreateApplicationBuilder(args);
        builder.Services
            .AddSingleton<IBus, InProcessBus>()
            .AddSingleton<ISettingsManager, MtrSettingsManager>()
            .AddSingleton<IMtrSettingsRepository, MtrSettingsRepository>()
            .AddSingleton<IMtrAppManager, MtrAppManager>()
            .AddSingleton<IMtrAudioServiceWatcher, MtrAudioServiceWatcher>()
            .AddHostedService<MtrSettingsBackgroundService>();
        return builder.Build();
    }

    public static void Main(string[] args) => BuildHost(args).Run();
}
