/*
 * Turns session, crash and generic events into AnalyticsEvent objects and posts each one to the
 * page as an analytics-event message. Until RegisterAnalyticsHandler supplies the web message
 * service, Track queues the events. Registration then swaps in the service and drains the queue
 * under the same lock, so after that point events go straight to the page.
 */
using Serilog;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Core.Services;

/// <summary>
/// Builds analytics events and posts them to the page. Events tracked before the page registers
/// its handler are queued and posted in order on registration.
/// </summary>
public class AnalyticsService : IAnalyticsService
{
    private static readonly ILogger Logger = Log.ForContext<AnalyticsService>();
    /// <summary>
    /// This queue's lock also guards webMessageService; both are always read and written together
    /// inside it.
    /// </summary>
    private readonly Queue<AnalyticsEvent> pendingEvents = new();
    private IWebMessageService? webMessageService;

    public void TrackSessionEvent(string actionType, string? actionResult = null, string? reason = null)
    {
        var analyticsEvent = new AnalyticsEvent { Element = "session", ActionType = actionType, ActionResult = actionResult };
        // ExtraData gets a reason key only when a reason is given, so a null reason adds nothing.
        if (reason != null)
        {
            analyticsEvent.ExtraData["reason"] = reason;
        }

        Track(analyticsEvent);
    }

    public void TrackCrashEvent(string element, string actionType, string actionResult)
    {
        Track(new AnalyticsEvent { Element = element, ActionType = actionType, ActionResult = actionResult });
    }

    public void TrackEvent(string element, string actionType)
    {
        Track(new AnalyticsEvent { Element = element, ActionType = actionType });
    }

    public void RegisterAnalyticsHandler(IWebMessageService webMessageService)
    {
        List<AnalyticsEvent> queued;
        // Track takes this same lock. An event therefore either lands in the queue before the copy
        // is taken or sees the new service, and is never left behind in an emptied queue.
        lock (this.pendingEvents)
        {
            this.webMessageService = webMessageService;
            // Copied so the posting below runs outside the lock.
            queued = [.. this.pendingEvents];
            this.pendingEvents.Clear();
        }

        Logger.Information("Analytics handler registered. Posting {Count} queued events.", queued.Count);
        foreach (var analyticsEvent in queued)
        {
            Post(webMessageService, analyticsEvent);
        }
    }

    private void Track(AnalyticsEvent analyticsEvent)
    {
        IWebMessageService? target;
        lock (this.pendingEvents)
        {
            target = this.webMessageService;
            if (target == null)
            {
                Logger.Debug("Queueing analytics event {Element}/{ActionType} until the page registers.", analyticsEvent.Element, analyticsEvent.ActionType);
                this.pendingEvents.Enqueue(analyticsEvent);
                return;
            }
        }

        // Posting outside the lock keeps a slow or throwing post from holding up other callers of
        // Track.
        Post(target, analyticsEvent);
    }

    private static void Post(IWebMessageService webMessageService, AnalyticsEvent analyticsEvent)
    {
        // A failed post is logged and dropped; the event is not put back in the queue.
        try
        {
            webMessageService.PostMessage(new { type = "analytics-event", payload = analyticsEvent });
        }
        catch (Exception ex)
        {
            Logger.Warning(ex, "Failed to post analytics event {Element}/{ActionType}.", analyticsEvent.Element, analyticsEvent.ActionType);
        }
    }
}
