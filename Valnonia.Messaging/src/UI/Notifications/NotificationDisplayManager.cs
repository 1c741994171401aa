/*
 * Keeps open notification windows in a list, oldest first, and places each new one beyond the ones
 * already open, in the corner the position service picks. Each window's Closed and SizeChanged
 * events lead back to Restack, which walks the list summing ActualHeight and moves every window to
 * its new top. A window with a display time gets a close timer, kept in a dictionary keyed by
 * window. Pausing records the time left so that resuming can continue from it. Display and
 * placement-setting changes restack through the dispatcher; those and theme changes raise
 * ScreenSettingsChanged.
 */
using Microsoft.Win32;
using Serilog;
using Valnonia.Messaging.Core.Application.DTOs.Notification;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Services.Notification;

namespace Valnonia.Messaging.UI.Notifications;

/// <summary>
/// Stacks the toast and call windows in the configured corner, moves them up or down when one
/// closes or changes size, and closes each after its display time. Call on the UI thread.
/// </summary>
public class NotificationDisplayManager : INotificationDisplayManager
{
    private static readonly ILogger Logger = Log.ForContext<NotificationDisplayManager>();

    private readonly INotificationPositionService positionService;
    private readonly IAppSettingsService appSettingsService;
    private readonly IFlashInTaskbarService flashInTaskbarService;
    private readonly INotificationTopmostService topmostService;
    private readonly IDispatcherTimerFactory timerFactory;
    private readonly IDispatcherService dispatcherService;

    /// <summary>
    /// Open notifications, oldest first; the oldest sits in the corner.
    /// </summary>
    private readonly List<IAnimatableNotification> notifications = new();
    /// <summary>
    /// Only notifications with a display time get an entry. StopTimer removes it on tick, on close
    /// and before a timer is restarted.
    /// </summary>
    private readonly Dictionary<IAnimatableNotification, CloseTimer> timers = new();

    public event EventHandler? ScreenSettingsChanged;

    public NotificationDisplayManager(
        INotificationPositionService positionService,
        IAppSettingsService appSettingsService,
        IThemeService themeService,
        IFlashInTaskbarService flashInTaskbarService,
        INotificationTopmostService topmostService,
        IDispatcherTimerFactory timerFactory,
        IDispatcherService dispatcherService)
    {
        this.positionService = positionService;
        this.appSettingsService = appSettingsService;
        this.flashInTaskbarService = flashInTaskbarService;
        this.topmostService = topmostService;
        this.timerFactory = timerFactory;
        this.dispatcherService = dispatcherService;

        SystemEvents.DisplaySettingsChanged += (s, e) => this.OnScreenSettingsChanged(true);
        // A theme change passes false, so it raises ScreenSettingsChanged without restacking.
        themeService.ThemeChanged += (s, e) => this.OnScreenSettingsChanged(false);
        this.appSettingsService.OnAppSettingsChanged += name =>
        {
            // Only the two settings the position service reads cause a restack; other setting
            // names are ignored here.
            if (name is nameof(IAppSettingsService.NotificationPosition) or nameof(IAppSettingsService.NotificationDisplay))
            {
                this.OnScreenSettingsChanged(true);
            }
        };
    }

    /// <summary>
    /// Order matters: the window joins the list and gets its handlers before it is placed and
    /// shown, so its first SizeChanged already restacks it.
    /// </summary>
    public void Show(IAnimatableNotification notification)
    {
        // Adding first makes GetStackedHeight sum the heights of every window ahead of this one in
        // the list.
        this.notifications.Add(notification);
        notification.Closed += this.Notification_Closed;
        notification.SizeChanged += this.Notification_SizeChanged;

        // The window has no height until it is laid out; its SizeChanged then restacks it.
        var workArea = this.positionService.GetWorkArea();
        notification.Left = this.positionService.GetLeft(workArea, notification.Width);
        // Example: two windows 120 and 90 high are open in a bottom corner of a work area at Y 0
        // that is 1040 high. A new window still reporting height 0 gets top 1040 - 210 - 0 = 830,
        // and the restack after layout moves it to 730 once its height of 100 is known.
        notification.Top = this.positionService.GetTop(workArea, this.GetStackedHeight(notification), notification.ActualHeight);
        notification.Show();

        // The timer starts after Show, so the display time counts from when the window appears; a
        // sticky window gets no timer.
        this.StartTimer(notification);
        this.topmostService.EnforceTopmost();

        if (this.appSettingsService.FlashNotificationInTaskbar)
        {
            this.flashInTaskbarService.Flash("main");
        }

        Logger.Information("Showing notification {ToastId}; {Count} open.", notification.ToastId, this.notifications.Count);
    }

    public bool TryUpdateExistingToast(IToastNotificationViewModel toast)
    {
        // A toast without a tag never replaces a window; false tells the caller that no window was
        // reused.
        if (string.IsNullOrEmpty(toast.Tag)) return false;

        // Only the first matching custom toast window, oldest first, is updated. A window whose
        // Toast is null never matches a non-empty tag.
        var existing = this.notifications.OfType<ICustomToastWindow>().FirstOrDefault(w => w.Toast?.Tag == toast.Tag);
        if (existing is null) return false;

        existing.UpdateContent(toast);
        // The updated toast gets its own display time from now on.
        this.StopTimer(existing);
        // StopTimer has removed the old entry, so StartTimer builds a fresh timer with the full
        // display time. For a sticky toast only the removal happens.
        this.StartTimer(existing);
        return true;
    }

    public void CloseToast(string id)
    {
        // ToList: closing may raise Closed, which changes the list.
        foreach (var notification in this.notifications.Where(n => n.ToastId == id).ToList())
        {
            // Each Close leads to Notification_Closed, which unsubscribes the window, stops its
            // timer, removes it from the list and restacks.
            notification.Close();
        }
    }

    public void CloseAllToasts()
    {
        foreach (var notification in this.notifications.ToList())
        {
            // Through Notification_Closed, every close leads to its own restack of the windows
            // still open.
            notification.Close();
        }
    }

    public void PauseTimer(IAnimatableNotification notification)
    {
        // A paused or sticky notification has nothing to pause, so repeated calls have no effect.
        if (this.timers.TryGetValue(notification, out var closeTimer) && closeTimer.IsRunning)
        {
            closeTimer.Timer.Stop();
            // Example: paused 2 s into a 5000 ms display time, DueAt is still 3 s away, so
            // Remaining is 3 s.
            closeTimer.Remaining = closeTimer.DueAt - DateTime.UtcNow;
            closeTimer.IsRunning = false;
        }
    }

    public void ResumeTimer(IAnimatableNotification notification, bool reset)
    {
        if (this.timers.TryGetValue(notification, out var closeTimer) && !closeTimer.IsRunning)
        {
            // With reset, the full display time starts again. Otherwise the time left is used,
            // clamped to at least 1 ms, so a timer paused at or past its due time fires almost at
            // once instead of getting a zero or negative interval.
            var interval = reset ? closeTimer.DisplayTime : Math.Max(closeTimer.Remaining.TotalMilliseconds, 1);
            this.RunTimer(closeTimer, interval);
        }
    }

    private void StartTimer(IAnimatableNotification notification)
    {
        // A notification without a display time is sticky and stays until it is closed.
        if (notification.DisplayTime is not { } displayTime) return;

        // displayTime is an int count of milliseconds, as RunTimer feeds it to AddMilliseconds.
        var closeTimer = new CloseTimer(this.timerFactory.Create(), displayTime);
        closeTimer.Timer.Tick += (s, e) =>
        {
            // The entry is removed before the close, so the StopTimer in Notification_Closed then
            // finds nothing left to stop.
            this.StopTimer(notification);
            notification.Close();
        };
        this.timers[notification] = closeTimer;
        this.RunTimer(closeTimer, displayTime);
    }

    private void RunTimer(CloseTimer closeTimer, double interval)
    {
        closeTimer.Timer.Interval = interval;
        // DueAt is in UTC, the same clock PauseTimer reads, so the time left can be computed at a
        // pause.
        closeTimer.DueAt = DateTime.UtcNow.AddMilliseconds(interval);
        closeTimer.IsRunning = true;
        closeTimer.Timer.Start();
    }

    private void StopTimer(IAnimatableNotification notification)
    {
        // Remove with out drops the entry and hands back its timer; a window without an entry is
        // left alone.
        if (this.timers.Remove(notification, out var closeTimer))
        {
            closeTimer.Timer.Stop();
        }
    }

    private void Notification_Closed(object? sender, EventArgs e)
    {
        if (sender is not IAnimatableNotification notification) return;

        notification.Closed -= this.Notification_Closed;
        notification.SizeChanged -= this.Notification_SizeChanged;
        this.StopTimer(notification);
        // The window leaves the list before Restack so that its gap closes.
        this.notifications.Remove(notification);
        this.Restack();
    }

    /// <summary>
    /// Any size change, including the first layout after Show, restacks all windows.
    /// </summary>
    private void Notification_SizeChanged(object? sender, EventArgs e) => this.Restack();

    /// <summary>
    /// Moves every open notification to its place in the stack, closing the gaps.
    /// </summary>
    private void Restack()
    {
        var workArea = this.positionService.GetWorkArea();
        double stackedHeight = 0;
        // Example: in a top corner with windows 120 and 90 high, they go to tops workArea.Y + 0
        // and workArea.Y + 120.
        foreach (var notification in this.notifications)
        {
            notification.Left = this.positionService.GetLeft(workArea, notification.Width);
            // Top goes through AnimateTo, while Left is set directly.
            notification.AnimateTo(this.positionService.GetTop(workArea, stackedHeight, notification.ActualHeight));
            stackedHeight += notification.ActualHeight;
        }

        this.topmostService.EnforceTopmost();
    }

    private double GetStackedHeight(IAnimatableNotification notification)
    {
        // Sums the heights of the windows ahead of this one; a window not in the list gets the sum
        // of all of them.
        return this.notifications.TakeWhile(n => n != notification).Sum(n => n.ActualHeight);
    }

    private void OnScreenSettingsChanged(bool placementChanged)
    {
        // System and settings events may come from another thread than the windows'.
        if (placementChanged)
        {
            this.dispatcherService.Invoke(this.Restack);
        }

        // Raised on whichever thread the source event came on, for placement and theme changes
        // alike.
        this.ScreenSettingsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The close timer of one notification, with what is needed to resume it after a pause.
    /// </summary>
    private sealed class CloseTimer
    {
        /// <summary>
        /// DisplayTime is kept so that ResumeTimer with reset can restart the full time.
        /// </summary>
        public CloseTimer(IDispatcherTimer timer, int displayTime)
        {
            this.Timer = timer;
            this.DisplayTime = displayTime;
        }

        public IDispatcherTimer Timer { get; }
        public int DisplayTime { get; }
        public DateTime DueAt { get; set; }
        /// <summary>
        /// Set by PauseTimer and read by ResumeTimer while IsRunning is false.
        /// </summary>
        public TimeSpan Remaining { get; set; }
        public bool IsRunning { get; set; }
    }
}
