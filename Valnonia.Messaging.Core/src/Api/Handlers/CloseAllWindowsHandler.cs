/*
 * Handles "close-all-windows" by recording a Logout session event. It then uses the dispatcher to
 * reset the badge count to zero, clear presence, close every toast and close each application
 * window except the one tagged "main".
 */
using System.Text.Json;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Enums;

namespace Valnonia.Messaging.Core.Api.Handlers;

public class CloseAllWindowsHandler : IApiHandler
{
    private static readonly ILogger Logger = Log.ForContext<CloseAllWindowsHandler>();
    private readonly IApplicationWindowProvider windowProvider;
    private readonly IBadgeService badgeService;
    private readonly IPresenceService presenceService;
    private readonly INotificationDisplayManager notificationDisplayManager;
    private readonly IDispatcherService dispatcherService;
    private readonly IAnalyticsService analyticsService;

    public CloseAllWindowsHandler(IApplicationWindowProvider windowProvider, IBadgeService badgeService, IPresenceService presenceService, INotificationDisplayManager notificationDisplayManager, IDispatcherService dispatcherService, IAnalyticsService analyticsService)
    {
        this.windowProvider = windowProvider;
        this.badgeService = badgeService;
        this.presenceService = presenceService;
        this.notificationDisplayManager = notificationDisplayManager;
        this.dispatcherService = dispatcherService;
        this.analyticsService = analyticsService;
    }

    public string MessageType => "close-all-windows";

    public Task HandleAsync(JsonElement payload, IWebMessageService webMessageService)
    {
        Logger.Information("Handling 'close-all-windows' command.");

        // Tracking errors are logged and swallowed, so the teardown below still runs.
        try
        {
            this.analyticsService.TrackSessionEvent("Logout");
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed to track Logout session event.");
        }

        // All state resets and window closes run inside one dispatcher call, in this order: badge,
        // presence, toasts, then windows.
        this.dispatcherService.Invoke(() =>
        {
            this.badgeService.CurrentCount = 0;
            this.presenceService.SetPresence(PresenceCategory.NoPresence);
            this.notificationDisplayManager.CloseAllToasts();
            // A window is kept only when its Tag's string form equals "main". A window with a null
            // Tag yields null, which differs from "main", so it is closed. The filtered windows
            // are copied into a list before any Close call runs.
            var windowsToClose = this.windowProvider.GetAllWindows()
                .Where(w => w.Tag?.ToString() != "main")
                .ToList();

            Logger.Information("Found {Count} windows to close.", windowsToClose.Count);
            foreach (var window in windowsToClose)
            {
                window.Close();
            }
        });

        return Task.CompletedTask;
    }
}
