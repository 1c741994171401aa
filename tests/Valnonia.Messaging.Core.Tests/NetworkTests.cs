/*
 * Tests NetworkErrorService's error overlay and reconnect polling, PodReachabilityChecker against
 * a local HTTP server, and VersionService's version reads. The service gets a ManualTimerFactory,
 * whose timers fire only when a test calls Fire, together with an InlineDispatcher and the Probe
 * fake. Each poll therefore runs inside the test and records the URL it probed. Overlay records
 * both overlay events and navigations. LocalPod serves a fixed status and body for each path and
 * lists the paths requested.
 */
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Core.Services;

namespace Valnonia.Messaging.Core.Tests;

public class NetworkTests
{
    private readonly ManualTimerFactory timers = new();
    private readonly Probe probe = new();
    private readonly Overlay overlay = new();

    private NetworkErrorService CreateService(string podUrl = "https://acme.pod.example", bool daily = false)
    {
        // Both settings come from HKCU: the pod URL and whether Client 2 daily is on.
        var settings = new MemoryConfig()
            .With(SettingSource.Hkcu, "PodUrl", podUrl)
            .With(SettingSource.Hkcu, "UseClient2Daily", daily)
            .Settings();
        var service = new NetworkErrorService(settings, timers, new InlineDispatcher(), probe);
        // One Overlay object serves as both the error view and the web view it navigates.
        service.Initialize(overlay, overlay);
        return service;
    }

    [Fact]
    public void ErrorOverlayPollsThePodThenNavigatesBackWhenReachable()
    {
        var service = CreateService();
        service.RecordNavigationTarget("https://acme.pod.example/client/chat");

        service.ShowNetworkError("-105");
        var timer = Assert.Single(timers.Created);
        // Showing an error passes its code to the view and starts one 10-second poll timer.
        Assert.Equal(("error:-105", 10000d, true), (overlay.Events[0], timer.Interval, timer.IsRunning));

        // The first tick probes the recorded target while it is unreachable, so nothing navigates.
        // The second tick finds it reachable, navigates back and stops the timer.
        timer.Fire();
        Assert.Empty(overlay.Navigated);

        probe.Reachable = true;
        timer.Fire();

        Assert.Equal(new[] { "https://acme.pod.example/client/chat" }, overlay.Navigated);
        Assert.Equal(new[] { "https://acme.pod.example/client/chat", "https://acme.pod.example/client/chat" }, probe.Probed);
        Assert.False(timer.IsRunning);
    }

    [Fact]
    public void SucceededNavigationStopsPollingAndHidesOverlay()
    {
        var service = CreateService();
        service.ShowNetworkError("-106");
        // A second error while the overlay is up still leaves a single timer.
        service.ShowNetworkError("-106");

        // After a successful navigation the overlay is hidden and polling stops, so the Retry that
        // follows probes nothing.
        service.HandleNavigationSucceeded();
        service.Retry();

        var timer = Assert.Single(timers.Created);
        Assert.False(timer.IsRunning);
        Assert.Equal("hide", overlay.Events[^1]);
        Assert.Empty(probe.Probed);
    }

    /// <summary>
    /// Without a recorded web navigation the pod URL is probed, on its daily path for a corporate
    /// pod with Client 2 daily on.
    /// </summary>
    [Theory]
    [InlineData(null, "https://corporate.pod.example/", true, "https://corporate.pod.example/apps/client2/daily")]
    [InlineData(null, "https://acme.pod.example", true, "https://acme.pod.example")]
    [InlineData("valnonia-error://overlay/index.html", "https://acme.pod.example", false, "https://acme.pod.example")]
    public void ManualRetryProbesTheReconnectTarget(string? recorded, string podUrl, bool daily, string expected)
    {
        var service = CreateService(podUrl, daily);
        // Case one: the corporate URL's trailing slash gives way to the daily path. Case two:
        // daily is on, but the pod is not corporate. Case three: the recorded overlay URL is not a
        // web navigation, so the pod URL is used.
        service.RecordNavigationTarget(recorded);
        service.ShowNetworkError(null);
        probe.Reachable = true;

        // Retry probes at once without waiting for a tick, and navigates when the target is
        // reachable.
        service.Retry();

        Assert.Equal(new[] { expected }, probe.Probed);
        Assert.Equal(new[] { expected }, overlay.Navigated);
    }

    [Fact]
    public async Task AnyHttpAnswerFromTheVersionEndpointMeansReachable()
    {
        using var pod = new LocalPod();
        // Even a 503 counts as reachable. The checker asks only for the version path on the URL's
        // origin, dropping the page path and query.
        pod.Routes["/apps/client2/version"] = (503, "");
        using var checker = new PodReachabilityChecker(new MemoryConfig().Settings());

        Assert.True(await checker.IsReachableAsync(pod.Url + "/client/chat?x=1"));
        Assert.Equal(new[] { "/apps/client2/version" }, pod.Requested);
    }

    [Fact]
    public async Task NoServerOrNoUrlMeansUnreachable()
    {
        using var checker = new PodReachabilityChecker(new MemoryConfig().With(SettingSource.Hklm, "CtWhitelist", new[] { "127.0.0.1" }).Settings());

        Assert.False(await checker.IsReachableAsync($"http://127.0.0.1:{LocalPod.FreePort()}"));
        // A string that is not a URL gives false rather than an exception.
        Assert.False(await checker.IsReachableAsync("not a url"));
    }

    [Fact]
    public async Task VersionsAreReadFromThePod()
    {
        using var pod = new LocalPod();
        // The backend version and build come from the first array element of the advanced health
        // check. The leading "sfe-lite-" is dropped from the artifact, while "web-2.1" in the next
        // test is kept whole. The "/client" path of the URL passed in is not part of the requests.
        pod.Routes["/webcontroller/HealthCheck/version/advanced"] = (200, "[{\"Implementation-Version\":\"20260302.3.9\",\"Implementation-Build\":\"build_2901\"}]");
        pod.Routes["/apps/client2/info"] = (200, "{\"artifact\":\"sfe-lite-20260302.3.7\"}");

        var info = await VersionService.FetchVersionInfoAsync(pod.Url + "/client");

        Assert.Equal(("20260302.3.9", "build_2901", "20260302.3.7"), (info.SbeVersion, info.SbeBuildNumber, info.SfeVersion));
    }

    /// <summary>
    /// A failed backend answer leaves its fields empty and the frontend version is still read.
    /// </summary>
    [Theory]
    [InlineData(500, "[]")]
    [InlineData(200, "not json")]
    [InlineData(200, "{\"Implementation-Version\":\"1\"}")]
    public async Task FailedBackendVersionStillReadsFrontendVersion(int status, string body)
    {
        // A 500 status, a body that is not JSON, and an object instead of an array all leave the
        // backend fields empty.
        using var pod = new LocalPod();
        pod.Routes["/webcontroller/HealthCheck/version/advanced"] = (status, body);
        pod.Routes["/apps/client2/info"] = (200, "{\"artifact\":\"web-2.1\"}");

        var info = await VersionService.FetchVersionInfoAsync(pod.Url);

        Assert.Equal(("", "", "web-2.1"), (info.SbeVersion, info.SbeBuildNumber, info.SfeVersion));
    }

    [Theory]
    [InlineData("")]
    [InlineData("::not a uri")]
    [InlineData("file:///C:/pod/index.html")]
    public async Task NoPodServerGivesEmptyVersions(string podUrl)
    {
        // An empty string, an unparsable string and a file URL all give three empty fields.
        var info = await VersionService.FetchVersionInfoAsync(podUrl);

        Assert.Equal(("", "", ""), (info.SbeVersion, info.SbeBuildNumber, info.SfeVersion));
    }

    private sealed class Probe : IPodReachabilityChecker
    {
        public bool Reachable;
        public readonly List<string> Probed = new();

        /// <summary>
        /// Records every probed URL and answers with the current Reachable value.
        /// </summary>
        public Task<bool> IsReachableAsync(string podUrl, CancellationToken cancellationToken = default)
        {
            Probed.Add(podUrl);
            return Task.FromResult(Reachable);
        }
    }

    /// <summary>
    /// The overlay view and the web view it navigates.
    /// </summary>
    private sealed class Overlay : INetworkErrorView, IMenuActionWebView
    {
        public readonly List<string> Events = new();
        public readonly List<string> Navigated = new();
        public void ShowError(string? errorCode) => Events.Add($"error:{errorCode}");
        public void Hide() => Events.Add("hide");
        public void Navigate(string url) => Navigated.Add(url);
        /// <summary>
        /// The editing and zoom members do nothing; only Navigate is recorded.
        /// </summary>
        public void Undo() { }
        public void Redo() { }
        public void Cut() { }
        public void Copy() { }
        public void Paste() { }
        public void SelectAll() { }
        public Task ExecuteScriptAsync(string script) => Task.CompletedTask;
        public void ZoomIn() { }
        public void ZoomOut() { }
        public void ResetZoom() { }
        public void OpenDevToolsWindow() { }
        public void OpenDefaultDownloadDialog() { }
        public void PasteAsPlainText() { }
    }
}
