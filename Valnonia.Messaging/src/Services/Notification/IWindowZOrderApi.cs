/*
 * Wraps the call that raises a window handle to the topmost z-order.
 */
namespace Valnonia.Messaging.Services.Notification;

public interface IWindowZOrderApi
{
    void BringToTopmost(nint handle);
}
