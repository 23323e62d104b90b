/*
 * Bridges bus events to the settings manager and the app manager. Settings requests are answered
 * by publishing fresh values read from the settings manager. Session, device and restart events
 * are passed on to the app manager. InitializeAsync hands the app manager the settings list read
 * at startup and starts the audio-service watcher, and Shutdown undoes that setup. Attached
 * devices are tracked by DeviceId so that E70 presence can be derived. E70 presence, together with
 * the stored preference and configured flags, decides whether the audio service should be enabled,
 * both on device changes and on each watcher status callback.
 */
using System.Collections.Concurrent;
using LensControlService.Events;
using LensControlService.Utilities;
using Microsoft.Extensions.Logging;

namespace LensControlService.MtrSettings;

public sealed class MtrSettingsBackgroundService : EventHandlingBackgroundService
{
    private readonly ISettingsManager mtrSettingsManager;
    private readonly IMtrAppManager mtrAppManager;
    private readonly IMtrAudioServiceWatcher audioServiceWatcher;
    /// <summary>
    /// Maps each attached DeviceId to its Pid. It is written on attach and detach and scanned by
    /// IsE70Attached, so it is the only record here of which devices are present.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> attachedPidsById = new();

    public MtrSettingsBackgroundService(
        ILogger<MtrSettingsBackgroundService> logger,
        IBus eventBus,
        ISettingsManager mtrSettingsManager,
        IMtrAppManager mtrAppManager,
        IMtrAudioServiceWatcher audioServiceWatcher) : base(logger, nameof(MtrSettingsBackgroundService), eventBus)
    {
        this.mtrSettingsManager = mtrSettingsManager;
        this.mtrAppManager = mtrAppManager;
        this.audioServiceWatcher = audioServiceWatcher;
        // Each handler is registered as blocking on the base class subscription, and the handlers
        // below publish their replies through that same subscription.
        subscription
            .RegisterBlocking<MtrSettingValueRequested>(HandleMtrSettingValueRequested)
            .RegisterBlocking<MtrSettingUpdateRequested>(HandleMtrSettingUpdateRequested)
            .RegisterBlocking<MtrSettingsRequested>(HandleMtrSettingsRequested)
            .RegisterBlocking<MtrServiceRestartRequested>(HandleMtrServiceRestartRequested)
            .RegisterBlocking<SessionEvent>(HandleSessionEvent)
            .RegisterBlocking<DeviceAttached>(HandleDeviceAttached)
            .RegisterBlocking<DeviceDetached>(HandleDeviceDetached);
    }

    private void HandleSessionEvent(SessionEvent sessionEvent)
    {
        logger.LogInformation("Session event received: {Event}", sessionEvent.SessionEventType.ToString());
        // Only logon and remote-connect tell the app manager that a session started; other session
        // event types are logged and otherwise ignored.
        if (sessionEvent.SessionEventType == SessionEventType.Logon ||
            sessionEvent.SessionEventType == SessionEventType.RemoteConnect)
        {
            mtrAppManager.SessionStarted();
        }
    }

    protected override async Task InitializeAsync(CancellationToken gracefulShutdownToken)
    {
        // The app manager gets the full settings list as read at startup; later changes reach it
        // one at a time through AppSettingsChanged.
        mtrAppManager.Initialize(mtrSettingsManager.GetMtrSettings());
        audioServiceWatcher.Start(gracefulShutdownToken);
        audioServiceWatcher.OnAudioServiceStatus += OnAudioServiceStatus;
        await Task.CompletedTask;
    }

    protected override void Shutdown(CancellationToken ungracefulShutdownToken)
    {
        // Unsubscribing before the Stop calls keeps OnAudioServiceStatus, which writes settings
        // and calls the app manager, from being raised through this handler during teardown.
        audioServiceWatcher.OnAudioServiceStatus -= OnAudioServiceStatus;
        mtrAppManager.Stop();
        audioServiceWatcher.Stop();
    }

    private void HandleMtrSettingsRequested(MtrSettingsRequested mtrSettingsRequested)
    {
        subscription.Publish(new MtrSettingsRead { Settings = mtrSettingsManager.GetMtrSettings() });
    }

    private void HandleMtrSettingValueRequested(MtrSettingValueRequested settingRequest)
    {
        subscription.Publish(new MtrSettingValueRead { Setting = mtrSettingsManager.GetMtrSetting(settingRequest.Name) });
    }

    private void HandleMtrSettingUpdateRequested(MtrSettingUpdateRequested settingUpdateRequested)
    {
        try
        {
            // Returns the setter's result. Unknown or read-only names, and values that are neither
            // a bool nor a parsable bool string, throw and land in the catch below with Status
            // false.
            var mtrSettingProcessed = mtrSettingsManager.ProcessMtrSettingsRequest(settingUpdateRequested.Name, settingUpdateRequested.Value);
            if (mtrSettingProcessed)
            {
                // The app manager is told only when the setter reports success.
                mtrAppManager.AppSettingsChanged(settingUpdateRequested.Name, settingUpdateRequested.Value);
            }

            subscription.Publish(new MtrSettingUpdated { Name = settingUpdateRequested.Name, Status = mtrSettingProcessed, ErrorDesc = "" });
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error updating MTR setting {SettingName}", settingUpdateRequested.Name);
            subscription.Publish(new MtrSettingUpdated { Name = settingUpdateRequested.Name, Status = false, ErrorDesc = ex.Message });
        }

        // Runs after both the success and the failure path, so clients always receive the value
        // now stored. A name with no getter makes GetMtrSetting throw here, outside the try.
        HandleMtrSettingValueRequested(new MtrSettingValueRequested { Name = settingUpdateRequested.Name });
    }

    private void HandleMtrServiceRestartRequested(MtrServiceRestartRequested requested)
    {
        mtrAppManager.RestartHPCC();
    }

    private void HandleDeviceAttached(DeviceAttached attached)
    {
        // A repeated attach for the same DeviceId replaces its Pid rather than adding a second
        // entry.
        attachedPidsById.AddOrUpdate(attached.Properties.DeviceId, attached.Properties.Pid, (oldKey, oldVal) => attached.Properties.Pid);
        OnE70AttachedChange(attached.Properties);
    }

    private void HandleDeviceDetached(DeviceDetached detached)
    {
        // Removal happens before OnE70AttachedChange so that IsE70Attached sees only the devices
        // still present; an unknown DeviceId is a no-op.
        attachedPidsById.TryRemove(detached.Properties.DeviceId, out _);
        OnE70AttachedChange(detached.Properties);
    }

    private bool IsE70Attached()
    {
        // True while any tracked device has the E70 Pid, so with two E70s attached, detaching one
        // still returns true.
        return attachedPidsById.Any(keyValuePair => keyValuePair.Value == MtrSettingsConstants.E70DevicePid);
    }

    private void OnAudioServiceStatus(bool osServiceEnabled, bool serviceRunning)
    {
        // Stores the watcher's running state through the AudioServiceRunning setter, then
        // publishes the resulting value.
        mtrSettingsManager.ProcessMtrSettingsRequest(MtrSettingsConstants.SettingAudioServiceRunning, serviceRunning);
        HandleMtrSettingValueRequested(new MtrSettingValueRequested { Name = MtrSettingsConstants.SettingAudioServiceRunning });

        // AudioServiceEnabled is a derived setting based on AudioServiceEnabledPreference, on an E70 device being attached, and the AudioServiceConfigured state.
        var audioServiceEnabledPreference = mtrSettingsManager.GetMtrSetting(MtrSettingsConstants.SettingAudioServiceEnabledPreference).ValueBool ?? false;
        var audioServiceConfigured = mtrSettingsManager.GetMtrSetting(MtrSettingsConstants.SettingAudioServiceConfigured).ValueBool ?? false;
        HandleMtrSettingValueRequested(new MtrSettingValueRequested { Name = MtrSettingsConstants.SettingAudioServiceEnabled });
        // Example: preference false, configured false and an E70 attached gives true; the same
        // with configured true gives false; preference true gives true regardless. A null
        // ValueBool counts as false.
        var audioServiceEnabled = audioServiceEnabledPreference || (!audioServiceConfigured && IsE70Attached());

        mtrAppManager.HandleAudioServiceStatus(audioServiceEnabled, osServiceEnabled, serviceRunning);
    }

    private void OnE70AttachedChange(DeviceData deviceData)
    {
        // Devices other than the E70 never change the audio service state.
        if (deviceData.Pid != MtrSettingsConstants.E70DevicePid)
        {
            return;
        }
        // Once the configured flag is true, attach and detach no longer drive the service; a null
        // flag counts as not configured.
        if (mtrSettingsManager.GetMtrSetting(MtrSettingsConstants.SettingAudioServiceConfigured).ValueBool ?? false)
        {
            return;
        }
        var audioServiceEnabled = IsE70Attached();
        logger.LogInformation("E70 attach/detach detected and E70 audio service state is not configured, {action} E70 audio service based on the {state} of an E70 device",
                              audioServiceEnabled ? "enable" : "disable",
                              audioServiceEnabled ? "presence" : "absence");
        mtrAppManager.HandleAudioServiceEnabled(audioServiceEnabled);
    }
}
