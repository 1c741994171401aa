using System;
using System.Threading.Tasks;
using Serilog;
using Valnonia.Messaging.Core.Helpers;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Core.Services;

/// <summary>
/// Coordinates the Valnonia-styled network error page: shows the overlay on a
/// navigation failure, polls the pod's version endpoint while it is shown, and
/// re-navigates once the pod is reachable again.
/// </summary>
public class NetworkErrorService : INetworkErrorService
{
    private static readonly ILogger Logger = Log.ForContext<NetworkErrorService>();

    private readonly IAppSettingsService appSettingsService;
    private readonly IDispatcherTimerFactory timerFactory;
    private readonly IDispatcherService dispatcherService;
    private readonly IPodReachabilityChecker reachabilityChecker;

    private INetworkErrorView? view;
    private IMenuActionWebView? navigator;

    private IDispatcherTimer? retryTimer;
    private string? targetUrl;
    private bool isErrorActive;
    private bool isChecking;

    /// <summary>
    /// Internal so the polling period can be changed without going through the interface.
    /// </summary>
    internal TimeSpan RetryInterval { get; set; } = TimeSpan.FromSeconds(10);

    public NetworkErrorService(IAppSettingsService appSettingsService, IDispatcherTimerFactory timerFactory, IDispatcherService dispatcherService, IPodReachabilityChecker reachabilityChecker)
    {
        this.appSettingsService = appSettingsService;
        this.timerFactory = timerFactory;
        this.dispatcherService = dispatcherService;
        this.reachabilityChecker = reachabilityChecker;
    }

    /// <summary>
    /// Must be called before errors are shown. Until then, ShowError, Hide and Navigate are
    /// silently skipped through the null checks.
    /// </summary>
    public void Initialize(INetworkErrorView view, IMenuActionWebView navigator)
    {
        this.view = view;
        this.navigator = navigator;
    }

    /// <summary>
    /// Empty input leaves the previous target unchanged.
    /// </summary>
    public void RecordNavigationTarget(string? uri)
    {
        if (string.IsNullOrWhiteSpace(uri))
        {
            return;
        }

        // Only keep real web navigations as a reconnect target; ignore the
        // overlay's own virtual-host URI and internal schemes.
        if (uri.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || uri.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            targetUrl = uri;
        }
    }

    public void ShowNetworkError(string? errorCode)
    {
        // The flag is set before polling starts, because reachability checks return early while it
        // is false.
        isErrorActive = true;
        view?.ShowError(errorCode);
        Logger.Warning("Showing network error overlay ({ErrorCode}); polling pod for reachability. Reconnect target: {Target}", errorCode, GetReloadUrl());
        StartAutoRetry();
    }

    public void HandleNavigationSucceeded()
    {
        // Any navigation success ends polling, even if no error was shown.
        StopAutoRetry();
        if (isErrorActive)
        {
            Logger.Information("Connection restored; hiding network error overlay.");
        }

        isErrorActive = false;
        view?.Hide();
    }

    public void Retry()
    {
        Logger.Information("Manual retry requested from the network error overlay.");
        // A manual retry runs outside the timer and is subject to the same in-progress and
        // active-error guards.
        _ = CheckReachabilityAsync();
    }

    /// <summary>
    /// Computes the pod URL to re-check and reconnect to: the last recorded
    /// navigation target, otherwise the configured pod URL, using the Client 2
    /// daily path on corporate pods when that setting is enabled.
    /// </summary>
    private string GetReloadUrl()
    {
        if (!string.IsNullOrWhiteSpace(targetUrl))
        {
            return targetUrl;
        }

        var podUrl = appSettingsService.PodUrl;
        var isCorporatePod = PodUrlHelper.IsCorporatePod(podUrl);
        // This must stay in step with MenuActionService.NavigateToPodUrl, which builds the same
        // URL.
        return (appSettingsService.UseClient2Daily && isCorporatePod) ? podUrl.TrimEnd('/') + "/apps/client2/daily" : podUrl;
    }

    private void StartAutoRetry()
    {
        // Repeated errors reuse the running timer instead of stacking tick handlers.
        if (retryTimer != null)
        {
            return;
        }

        retryTimer = timerFactory.Create();
        retryTimer.Interval = RetryInterval.TotalMilliseconds;
        retryTimer.Tick += OnRetryTick;
        retryTimer.Start();
    }

    private void StopAutoRetry()
    {
        if (retryTimer == null)
        {
            return;
        }

        retryTimer.Stop();
        // Unhooking lets a later StartAutoRetry create a fresh timer without double handlers.
        retryTimer.Tick -= OnRetryTick;
        retryTimer = null;
    }

    private async void OnRetryTick(object? sender, EventArgs e)
    {
        // With the system timer, ticks arrive on a worker thread, which is why the navigation
        // below is dispatched.
        await CheckReachabilityAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Listens for the pod's version endpoint to become reachable again while the
    /// overlay is visible, then navigates back to Valnonia to restore the session.
    /// </summary>
    private async Task CheckReachabilityAsync()
    {
        // Prevents overlapping probes when a tick or manual retry fires while one is still
        // pending. This can be slower than the 10 s interval, since the probe timeout is also 10
        // s.
        if (isChecking || !isErrorActive)
        {
            return;
        }

        isChecking = true;
        try
        {
            var url = GetReloadUrl();
            var reachable = await reachabilityChecker.IsReachableAsync(url).ConfigureAwait(false);
            if (!reachable)
            {
                Logger.Information("Pod not reachable; {Url}.", url);
                return;
            }

            // isErrorActive is checked again on the dispatcher because a successful navigation may
            // have cleared it while the probe was running.
            dispatcherService.Invoke(
                () =>
                {
                    if (!isErrorActive)
                    {
                        // The error was cleared (e.g. the user navigated away) before we could act.
                        return;
                    }

                    Logger.Information("Pod reachable; navigating to {Url}.", url);
                    StopAutoRetry();
                    navigator?.Navigate(url);
                });
        }
        finally
        {
            // Reset on every path, including early return and exceptions, so polling never wedges.
            isChecking = false;
        }
    }
}
