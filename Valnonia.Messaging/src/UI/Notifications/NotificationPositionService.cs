using Valnonia.Messaging.Core.Application.DTOs.Common;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.UI.Notifications;

/// <summary>
/// Places notifications in the corner NotificationPosition names, on the display
/// NotificationDisplay names. Both settings are read on every call, so a change applies to the
/// next placement.
/// </summary>
public class NotificationPositionService : INotificationPositionService
{
    private readonly IScreenService screenService;
    private readonly IAppSettingsService appSettingsService;

    public NotificationPositionService(IScreenService screenService, IAppSettingsService appSettingsService)
    {
        this.screenService = screenService;
        this.appSettingsService = appSettingsService;
    }

    public Rect GetWorkArea()
    {
        // The display is a 1-based screen number or a device name; an unknown one falls back to
        // the main window's screen.
        return this.screenService.GetWorkArea(this.appSettingsService.NotificationDisplay);
    }

    public double GetTop(Rect workArea, double stackedHeight, double height)
    {
        // In the top corners the stack grows downwards, in the bottom corners upwards.
        return this.GetCorner() is NotificationCorner.TopLeft or NotificationCorner.TopRight
            ? workArea.Y + stackedHeight
            : workArea.Y + workArea.Height - stackedHeight - height;
    }

    public double GetLeft(Rect workArea, double width)
    {
        return this.GetCorner() is NotificationCorner.TopLeft or NotificationCorner.BottomLeft
            ? workArea.X
            : workArea.X + workArea.Width - width;
    }

    private NotificationCorner GetCorner()
    {
        // The setting holds a corner name such as "TopRight"; the page sends it lower-cased.
        return Enum.TryParse<NotificationCorner>(this.appSettingsService.NotificationPosition, true, out var corner)
            ? corner
            : NotificationCorner.TopRight;
    }
}
