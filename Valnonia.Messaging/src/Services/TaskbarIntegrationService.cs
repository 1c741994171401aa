using Serilog;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Enums;

namespace Valnonia.Messaging.Services;

/// <summary>
/// Keeps the main window's taskbar overlay in step with the unread count and the presence.
/// </summary>
public class TaskbarIntegrationService
{
    private static readonly ILogger Logger = Log.ForContext<TaskbarIntegrationService>();
    private readonly ITaskbarItemInfo taskbarItemInfo;
    private readonly ITaskbarUIFactory uiFactory;
    private readonly IBadgeService badgeService;
    private readonly IPresenceService presenceService;
    private readonly IDispatcherService dispatcherService;

    public TaskbarIntegrationService(
        ITaskbarItemInfo taskbarItemInfo,
        ITaskbarUIFactory uiFactory,
        IBadgeService badgeService,
        IPresenceService presenceService,
        IDispatcherService dispatcherService)
    {
        this.taskbarItemInfo = taskbarItemInfo;
        this.uiFactory = uiFactory;
        this.badgeService = badgeService;
        this.presenceService = presenceService;
        this.dispatcherService = dispatcherService;

        badgeService.BadgeChanged += count => UpdateOverlay();
        presenceService.PresenceChanged += presence => UpdateOverlay();
        UpdateOverlay();
    }

    /// <summary>
    /// Both events redraw from the current values of both services, since one overlay shows the
    /// two together. With no presence and no unread messages the overlay is cleared.
    /// </summary>
    private void UpdateOverlay()
    {
        var presence = presenceService.CurrentStatus;
        var count = badgeService.CurrentCount;
        dispatcherService.Invoke(() =>
        {
            taskbarItemInfo.Overlay = presence == PresenceCategory.NoPresence && count == 0
                ? null
                : uiFactory.CreateCompositeOverlay(presence, count);
        });
        Logger.Debug("Taskbar overlay updated: presence {Presence}, badge {Count}", presence, count);
    }
}
