// Stand-in for the Windows service manager, built in on a non-Windows build: a service is installed where its key is in
// the registry stand-in, and its status is held in memory beside that key.
using System.Collections.Concurrent;
using Microsoft.Win32;

namespace System.ServiceProcess;

public enum ServiceControllerStatus
{
    Stopped = 1,
    Running = 4
}

public class ServiceController : IDisposable
{
    private static readonly ConcurrentDictionary<RegistryKey, ServiceControllerStatus> statuses = new();
    private readonly string serviceName;

    public ServiceController(string serviceName)
    {
        this.serviceName = serviceName;
    }

    public ServiceControllerStatus Status => statuses.GetValueOrDefault(ServiceKey(), ServiceControllerStatus.Stopped);

    /// <summary>
    /// Applies at once here; .NET Start only sends the request and returns.
    /// </summary>
    public void Start()
    {
        var serviceKey = ServiceKey();
        if (serviceKey.GetValue("Start") is 4)
        {
            throw new InvalidOperationException($"Cannot start service {serviceName}: it is disabled.");
        }
        statuses[serviceKey] = ServiceControllerStatus.Running;
    }

    public void Stop() => statuses[ServiceKey()] = ServiceControllerStatus.Stopped;

    public void Dispose()
    {
    }

    private RegistryKey ServiceKey() => Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + serviceName)
        ?? throw new InvalidOperationException($"Service {serviceName} was not found on computer '.'.");
}
