/*
 * Each test loads a registry from JSON, builds and starts the host, then publishes requests and
 * checks the replies, the plugin processes and the audio service; replies are read right after
 * each Publish, so they must arrive during that call.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.ServiceProcess;
using LensControlService.Events;
using LensControlService.MtrSettings;
using LensControlService.PolyDeviceApi;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Win32;
using Xunit;

namespace LensControlService.Tests;

// Program's host on a registry of its own, driven on its bus
public sealed class MtrSettingsServiceTests : IDisposable
{
    private static readonly DeviceData E70 = new() { DeviceId = "usb-7", Pid = "92a1" };
    private readonly ConcurrentQueue<object> received = new();
    private IHost? host;
    private Subscription bus = null!;

    /// <summary>
    /// Also run at the start of Start, so a test can reload the registry and get a fresh host.
    /// </summary>
    public void Dispose() => host?.StopAsync().Wait();

    /// <summary>
    /// Defaults: EnableRoomControlPlugin 1, no EnableAudioService value and start value 3; start 0
    /// names an empty service key, so the audio service counts as not installed.
    /// </summary>
    private void Start(string plugin = "\"EnableRoomControlPlugin\": 1", string user = "Skype", int start = 3)
    {
        Dispose();
        // InstallLocation points five levels above the test output directory, where StartHPCC
        // looks for the plugin executable; an empty plugin argument leaves the plugin key with no
        // values.
        RegistryStandIn.Load($$"""
            {
              "SOFTWARE/Microsoft/Windows NT/CurrentVersion/Winlogon": { "DefaultUserName": "{{user}}" },
              "SOFTWARE/Microsoft/Windows/CurrentVersion": {
                "Authentication/LogonUI": { "LastLoggedOnDisplayName": "Room 7" },
                "Uninstall/C": { "DisplayName": "IXVEVO Console Control", "DisplayVersion": "3.2", "InstallLocation": "{{AppContext.BaseDirectory}}../../../../../stubs" },
                "Uninstall/A": { "DisplayName": "IXVEVO E70 Audio Service", "DisplayVersion": "1.4" } },
              "SOFTWARE/IXVEVO/ConsoleControl": { {{plugin}} },
              "SYSTEM/CurrentControlSet/Services/{{(start > 0 ? MtrSettingsConstants.AudioServiceName : "")}}": { "Start": {{start}} }
            }
            """);
        host = Program.BuildHost([]);
        // Subscribing before host.Start catches replies published while the host starts, which the
        // last test waits for.
        bus = host.Services.GetRequiredService<IBus>().Subscribe("Tests")
            .RegisterBlocking<MtrSettingsRead>(received.Enqueue)
            .RegisterBlocking<MtrSettingValueRead>(received.Enqueue)
            .RegisterBlocking<MtrSettingUpdated>(received.Enqueue);
        host.Start();
    }

    private Setting Read(string name)
    {
        bus.Publish(new MtrSettingValueRequested { Name = name });
        // The newest reply for that name counts, so earlier reads of the same name do not
        // interfere.
        return received.OfType<MtrSettingValueRead>().Last(read => read.Setting.Name == name).Setting;
    }

    private void Update(string name, object value) => bus.Publish(new MtrSettingUpdateRequested { Name = name, Value = value });

    /// <summary>
    /// Waits up to 10 seconds, for results that come from background work rather than during
    /// Publish.
    /// </summary>
    private static void WaitUntil(Func<bool> condition) => Assert.True(SpinWait.SpinUntil(condition, 10000));

    private void Session(SessionEventType sessionEventType) => bus.Publish(new SessionEvent { SessionEventType = sessionEventType });

    /// <summary>
    /// Kills the one running plugin from outside, as if it had exited; Assert.Single fails if there
    /// are none or several.
    /// </summary>
    private static void EndPlugin()
    {
        var plugin = Process.GetProcessById(Assert.Single(Plugins()));
        plugin.Kill();
        plugin.WaitForExit();
    }

    private static int[] Plugins() => Process.GetProcessesByName(MtrSettingsConstants.HPCCExecutableName).Select(plugin => plugin.Id).ToArray();

    private static string AudioService() => new ServiceController(MtrSettingsConstants.AudioServiceName).Status + " "
        + RegistryStandIn.LocalMachine.OpenSubKey(MtrSettingsConstants.AudioServiceRegistryKey)!.GetValue("Start");

    [Fact]
    public void ListsTheNineSettingsFromTheRegistryAndReadsOnePastAnUnknownName()
    {
        Start();
        // An unknown name goes first, to check that it leaves the later read working.
        bus.Publish(new MtrSettingValueRequested { Name = "NoSuchSetting" });
        Assert.Equal("Room 7", Read("MTRUserDisplayName").ValueString);
        bus.Publish(new MtrSettingsRequested());
        var settings = received.OfType<MtrSettingsRead>().Single().Settings;
        Assert.Equal(9, settings.Count);
        Assert.Contains(settings, setting => setting is { Name: "RoomControlPlugin", ValueBool: true, Meta.ReadOnly: false });
        Assert.Contains(settings, setting => setting is { Name: "HPCCInstalledVersion", ValueString: "3.2", Meta.ReadOnly: true });
    }

    [Fact]
    public void UpdateWritesTheRegistryAndRefusesInvalidValuesAndReadOnlySettings()
    {
        // With no plugin values, true succeeds and reads back true, maybe fails and leaves true,
        // and the read-only version fails and reads back 3.2.
        Start(plugin: "");
        Update("RoomControlPlugin", "true");
        Update("RoomControlPlugin", "maybe");
        Update("HPCCInstalledVersion", "4.0");
        // each update is answered with its status or the reason it failed, then the value read back from the registry
        Assert.Equal([true, true, "Invalid value for boolean setting maybe", true, "ProcessSettingsRequest(): Setting HPCCInstalledVersion not supported", "3.2"],
            received.Select(reply => reply is MtrSettingUpdated update ? update.Status ? true : update.ErrorDesc : ((MtrSettingValueRead)reply).Setting.Value));
    }

    // ready, not installed, no Teams Room
    [Theory]
    [InlineData("\"EnableAudioService\": 1", "Skype", 3, true, true)]
    [InlineData("", "Skype", 0, false, true)]
    [InlineData("", "Admin", 3, false, false)]
    public void AudioServiceSettingsFollowTheStatus(string plugin, string user, int start, bool enabled, bool visible)
    {
        // Only the first case is ready, so only it has the setting on and enabled; the others fail
        // on installation and on the account, and only the account failure hides the setting and
        // its version.
        Start(plugin, user, start);
        var setting = Read("AudioServiceEnabled");
        Assert.Equal((enabled, enabled, visible, visible ? "1.4" : null), (setting.ValueBool, setting.Meta.Enabled, setting.Meta.Visible, Read("AudioServiceVersion").ValueString));
    }

    [Fact]
    public void PluginFollowsRoomControlPluginAndSessionsAndEndsWithTheHost()
    {
        // The plugin starts with the host; turning the flag off kills it and a logon leaves it
        // down; turned on again it starts, and once killed a logoff leaves it down while a logon
        // or remote connect restarts it; stopping the host ends it.
        Start();
        WaitUntil(() => Plugins().Length == 1);
        Update("RoomControlPlugin", false);
        Session(SessionEventType.Logon);
        Assert.Empty(Plugins());
        Update("RoomControlPlugin", true);
        EndPlugin();
        Session(SessionEventType.Logoff);
        Assert.Empty(Plugins());
        Session(SessionEventType.Logon);
        EndPlugin();
        Session(SessionEventType.RemoteConnect);
        Assert.Single(Plugins());
        Dispose();
        Assert.Empty(Plugins());
    }

    [Fact]
    public void RestartAndSnapshotChangeEachStartANewPlugin()
    {
        // Restart and a snapshot change with a live plugin each kill and relaunch it, so the three
        // process ids differ.
        Start();
        WaitUntil(() => Plugins().Length == 1);
        var first = Plugins()[0];
        bus.Publish(new MtrServiceRestartRequested());
        var second = Assert.Single(Plugins());
        Update("SnapshotEnabled", "true");
        Assert.Equal(3, new[] { first, second, Assert.Single(Plugins()) }.Distinct().Count());
    }

    [Fact]
    public void E70StartsAnUnconfiguredAudioServiceUntilDetachedAndLeavesAConfiguredOne()
    {
        // With no preference stored, attaching the E70 starts the service and rewrites its start
        // value, and detaching stops it and rewrites it again; with the preference stored as 0,
        // attaching leaves the service as it was.
        Start();
        bus.Publish(new DeviceAttached { Properties = E70 });
        Assert.Equal("Running 2", AudioService());
        // not configured: whether the service runs
        WaitUntil(() => Read("AudioServiceEnabled").ValueBool == true);
        bus.Publish(new DeviceDetached { Properties = E70 });
        Assert.Equal("Stopped 4", AudioService());
        Start("\"EnableAudioService\": 0");
        bus.Publish(new DeviceAttached { Properties = E70 });
        Assert.Equal("Stopped 3", AudioService());
    }

    [Fact]
    public void AudioServiceChangeReachesTheBusAndTheServiceFollowsThePreference()
    {
        // The preference is on while the start value is 4, so the service is reset and started
        // with no request, and an AudioServiceRunning reply with true is published unasked once it
        // runs.
        Start("\"EnableAudioService\": 1", start: 4);
        WaitUntil(() => received.Any(reply => reply is MtrSettingValueRead { Setting: { Name: "AudioServiceRunning", ValueBool: true } }));
        Assert.Equal("Running 2", AudioService());
    }
}
