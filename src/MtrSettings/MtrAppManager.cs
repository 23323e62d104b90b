/*
 * Keeps the HPCC plugin process and the audio service in line with settings. The camera control
 * flag, set by Initialize and AppSettingsChanged, decides whether SessionStarted launches the
 * plugin, and StartHPCC and Stop share one process handle under hpccLock. HandleAudioServiceStatus
 * acts only when the observed start value or running state differs from the wanted one.
 */
using System.Collections.Immutable;
using System.Diagnostics;
using System.ServiceProcess;
using LensControlService.PolyDeviceApi;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using static LensControlService.MtrSettings.MtrSettingsConstants;

namespace LensControlService.MtrSettings;

public sealed class MtrAppManager : IMtrAppManager
{
    private readonly ILogger<MtrAppManager> logger;
    private readonly IMtrSettingsRepository repository;
    private readonly object hpccLock = new();
    private Process? hpccProcess;
    private volatile bool cameraControlEnabled;

    public MtrAppManager(ILogger<MtrAppManager> logger, IMtrSettingsRepository repository)
    {
        this.logger = logger;
        this.repository = repository;
    }

    public void Initialize(IImmutableList<Setting> settings)
    {
        // Only an entry named SettingCameraControl with ValueBool true turns it on; a missing
        // entry or a null ValueBool leaves it off.
        cameraControlEnabled = settings.Any(setting => setting is { Name: SettingCameraControl, ValueBool: true });
        SessionStarted();
    }

    public void SessionStarted()
    {
        if (cameraControlEnabled)
        {
            StartHPCC();
        }
    }

    public void AppSettingsChanged(string settingName, object value)
    {
        switch (settingName)
        {
            case SettingCameraControl:
                // Convert.ToBoolean takes a bool or the strings true and false in any case; any
                // other string throws FormatException to the caller.
                cameraControlEnabled = Convert.ToBoolean(value);
                if (!cameraControlEnabled)
                {
                    Stop();
                }
                SessionStarted();
                break;
            // the plugin reads the snapshot setting when it starts
            case SettingSnapshotEnabledControl when hpccProcess is { HasExited: false }:
                RestartHPCC();
                break;
            case SettingAudioServiceEnabled:
            case SettingAudioServiceEnabledPreference:
                HandleAudioServiceEnabled(Convert.ToBoolean(value));
                break;
        }
    }

    /// <summary>
    /// Stop kills and clears hpccProcess, so StartHPCC launches a new process if the executable
    /// exists, whether or not camera control is on.
    /// </summary>
    public void RestartHPCC()
    {
        Stop();
        StartHPCC();
    }

    public void HandleAudioServiceEnabled(bool enabled)
    {
        try
        {
            using var service = new ServiceController(AudioServiceName);
            var running = service.Status == ServiceControllerStatus.Running;
            using var serviceKey = Registry.LocalMachine.OpenSubKey(AudioServiceRegistryKey, true);
            if (running && !enabled)
            {
                service.Stop();
            }
            serviceKey?.SetValue(ServiceStartKey, enabled ? ServiceStartAutomatic : ServiceStartDisabled, RegistryValueKind.DWord);
            // Starting comes after the start value is rewritten because a service whose start
            // value says disabled cannot be started.
            if (!running && enabled)
            {
                service.Start();
            }
        }
        catch (InvalidOperationException ex)
        {
            logger.LogWarning(ex, "E70 audio service could not be set to enabled: {Enabled}", enabled);
        }
    }

    public void HandleAudioServiceStatus(bool enabled, bool osServiceEnabled, bool serviceRunning)
    {
        // Example: wanted on, start value automatic but the service stopped, so the running check
        // differs and the service is started; when both flags equal the wanted state nothing is
        // done.
        if (osServiceEnabled != enabled || serviceRunning != enabled)
        {
            HandleAudioServiceEnabled(enabled);
        }
    }

    public void Stop()
    {
        lock (hpccLock)
        {
            // Kill(true) ends the whole process tree, and WaitForExit blocks until it is gone, so
            // a start right after sees no live process.
            hpccProcess?.Kill(true);
            hpccProcess?.WaitForExit();
            hpccProcess = null;
        }
    }

    private void StartHPCC()
    {
        lock (hpccLock)
        {
            if (hpccProcess is { HasExited: false })
            {
                return;
            }
            // With no uninstall entry the location is empty, so the path is the bare executable
            // name, checked against the working directory.
            var hpccPath = Path.Combine(repository.GetHPCCInstallLocation(), HPCCExecutableName);
            if (!File.Exists(hpccPath))
            {
                logger.LogWarning("Console control plugin {Path} is not installed", hpccPath);
                return;
            }
            hpccProcess = Process.Start(hpccPath);
        }
    }
}
