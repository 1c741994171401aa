/*
 * Tracks notification window handles so they can all be kept topmost.
 */
namespace Valnonia.Messaging.Services.Notification;

public interface INotificationTopmostService
{
    void RegisterNotification(nint handle);

    void UnregisterNotification(nint handle);

    void EnforceTopmost();
}
