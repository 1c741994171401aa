using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Core.Services;

/// <summary>
/// Monitors for user inactivity and notifies the DLL.
/// </summary>
public class UserActivityService : IUserActivityService, IDisposable
{
    private static readonly Serilog.ILogger Logger = Serilog.Log.ForContext<UserActivityService>();

    private readonly IManaSSFBridge manaSSFBridge;
    private readonly IWebMessageService? webMessageService;
    private readonly IUserIdleDetector idleDetector;
    private readonly IDispatcherTimerFactory timerFactory;
    private readonly IDispatcherService dispatcherService;
    private IDispatcherTimer? mainTimer;
    private IDispatcherTimer? fastTimer;

    /// <summary>
    /// Zero until SetThresholdAndStart succeeds; timers only exist after that.
    /// </summary>
    private int idleThresholdMs;
    private bool isInactive;

    public UserActivityService(
        IManaSSFBridge manaSSFBridge,
        IUserIdleDetector idleDetector,
        IDispatcherTimerFactory timerFactory,
        IDispatcherService dispatcherService,
        IWebMessageService? webMessageService = null)
    {
        this.manaSSFBridge = manaSSFBridge;
        this.idleDetector = idleDetector;
        this.timerFactory = timerFactory;
        this.dispatcherService = dispatcherService;
        this.webMessageService = webMessageService;
    }

    /// <summary>
    /// Sets the idle threshold and starts the activity monitoring.
    /// </summary>
    /// <param name="thresholdMs">The idle threshold in milliseconds.</param>
    public void SetThresholdAndStart(int thresholdMs)
    {
        // A non-positive threshold leaves any timers from an earlier call running with their old
        // settings.
        if (thresholdMs <= 0)
        {
            Logger.Warning("UserActivityService: Invalid idle threshold received: {ThresholdMs}. Monitoring will not start.", thresholdMs);
            return;
        }

        this.idleThresholdMs = thresholdMs;

        // Clean up any previously running timers
        if (this.mainTimer != null)
        {
            this.mainTimer.Stop();
            this.mainTimer.Tick -= this.OnMainTimerTick;
        }

        if (this.fastTimer != null)
        {
            this.fastTimer.Stop();
            this.fastTimer.Tick -= this.OnFastTimerTick;
        }

        // Create and configure the main timer
        this.mainTimer = this.timerFactory.Create();
        this.mainTimer.Interval = this.idleThresholdMs;
        this.mainTimer.Tick += this.OnMainTimerTick;

        // Create the fast-polling timer (1-second interval)
        this.fastTimer = this.timerFactory.Create();
        // While the user is inactive, activity is polled every second so a return is reported
        // quickly, instead of waiting up to a full threshold interval.
        this.fastTimer.Interval = 1000;
        this.fastTimer.Tick += this.OnFastTimerTick;

        Logger.Information("UserActivityService started with an idle threshold of {IdleThreshold} ms.", this.idleThresholdMs);

        // Immediately check activity when monitoring starts. The new timers start from the active
        // state, so an idle user gets fast polling and the main timer only runs while active.
        this.isInactive = false;
        this.CheckActivity();

        if (!this.isInactive)
        {
            this.mainTimer.Start();
        }
    }

    /// <summary>
    /// Dispose the managed resources.
    /// </summary>
    public void Dispose()
    {
        if (this.mainTimer != null)
        {
            this.mainTimer.Stop();
            this.mainTimer.Tick -= this.OnMainTimerTick;
        }

        if (this.fastTimer != null)
        {
            this.fastTimer.Stop();
            this.fastTimer.Tick -= this.OnFastTimerTick;
        }

        Logger.Information("UserActivityService disposed.");
    }

    private void CheckActivity()
    {
        // Ensure the check runs on the UI thread
        this.dispatcherService.Invoke(() =>
        {
            var idleTimeInMs = this.idleDetector.GetIdleTimeMs();

            // Check if the user is active
            if (idleTimeInMs < this.idleThresholdMs)
            {
                // Transition to active
                if (this.isInactive)
                {
                    Logger.Information("User is now active. Stopping fast polling.");
                    this.fastTimer?.Stop();
                    this.mainTimer?.Start();
                    this.isInactive = false;
                }

                this.SendActivityMessage(idleTimeInMs);
            }
            else
            {
                // User is inactive
                if (!this.isInactive)
                {
                    Logger.Information("User is now inactive. Starting fast polling.");
                    this.mainTimer?.Stop();
                    this.fastTimer?.Start();
                    this.isInactive = true;
                }
            }
        });
    }

    private void OnMainTimerTick(object? sender, EventArgs e) => this.CheckActivity();

    private void OnFastTimerTick(object? sender, EventArgs e) => this.CheckActivity();

    /// <summary>
    /// Sends the activity message to the DLL via the bridge.
    /// </summary>
    /// <param name="idleTimeInMs">The user's idle time in milliseconds.</param>
    private async void SendActivityMessage(uint idleTimeInMs)
    {
        // Nothing awaits this method, so a failed send is logged here instead of reaching the
        // dispatcher.
        try
        {
            await this.manaSSFBridge.SendActivity(idleTimeInMs);
        }
        catch (Exception ex)
        {
            Logger.Warning(ex, "Failed to send activity to the bridge.");
        }

        // Also send activity to the main window via WebMessageService
        if (this.webMessageService != null)
        {
            var activityMessage = new WebMessageModels.ActivityWebViewMessage("activity-detection", idleTimeInMs);
            this.webMessageService.PostMessage(activityMessage);
        }
    }
}
