/*
 * Polls the audio service on a background thread and raises OnAudioServiceStatus, on that thread,
 * only when its start-automatic or running flag changes; Stop or the caller's token ends the loop.
 */
using System.ServiceProcess;
using Microsoft.Win32;
using static LensControlService.MtrSettings.MtrSettingsConstants;

namespace LensControlService.MtrSettings;

public sealed class MtrAudioServiceWatcher : IMtrAudioServiceWatcher
{
    private CancellationTokenSource? pollingCancellation;

    public event Action<bool, bool>? OnAudioServiceStatus;

    public void Start(CancellationToken cancellationToken)
    {
        pollingCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        var stopping = pollingCancellation.Token.WaitHandle;
        new Thread(() =>
        {
            (bool OsServiceEnabled, bool ServiceRunning)? lastStatus = null;
            // WaitOne returns false on timeout and true once cancelled, so the first reading comes
            // one interval after Start.
            while (!stopping.WaitOne(AudioServicePollIntervalMs))
            {
                var status = ReadStatus();
                // lastStatus starts null, so the first reading is always reported.
                if (status != lastStatus)
                {
                    lastStatus = status;
                    OnAudioServiceStatus?.Invoke(status.OsServiceEnabled, status.ServiceRunning);
                }
            }
        }) { IsBackground = true }.Start();
    }

    public void Stop() => pollingCancellation?.Cancel();

    private static (bool OsServiceEnabled, bool ServiceRunning) ReadStatus()
    {
        try
        {
            using var service = new ServiceController(AudioServiceName);
            using var serviceKey = Registry.LocalMachine.OpenSubKey(AudioServiceRegistryKey);
            // Enabled means the start value equals ServiceStartAutomatic; a missing key or any
            // other value counts as not enabled.
            return (serviceKey?.GetValue(ServiceStartKey) is ServiceStartAutomatic, service.Status == ServiceControllerStatus.Running);
        }
        catch (InvalidOperationException) // the service is not installed
        {
            return (false, false);
        }
    }
}
