using System.Collections.Generic;

namespace Valnonia.Messaging.Services.Notification;

/// <summary>
/// Keeps the open notification windows above other topmost windows, such as a full-screen app
/// raised after the notification appeared.
/// </summary>
public class NotificationTopmostService : INotificationTopmostService
{
    private readonly IWindowZOrderApi windowZOrderApi;
    private readonly HashSet<nint> handles = new();
    private readonly object handlesLock = new();

    public NotificationTopmostService(IWindowZOrderApi windowZOrderApi)
    {
        this.windowZOrderApi = windowZOrderApi;
    }

    public void RegisterNotification(nint handle)
    {
        if (handle == IntPtr.Zero) return;

        lock (this.handlesLock)
        {
            this.handles.Add(handle);
        }

        this.windowZOrderApi.BringToTopmost(handle);
    }

    public void UnregisterNotification(nint handle)
    {
        lock (this.handlesLock)
        {
            this.handles.Remove(handle);
        }
    }

    public void EnforceTopmost()
    {
        // A copy is taken so a window registering or closing meanwhile does not break the loop.
        nint[] current;
        lock (this.handlesLock)
        {
            current = this.handles.ToArray();
        }

        foreach (var handle in current)
        {
            this.windowZOrderApi.BringToTopmost(handle);
        }
    }
}
