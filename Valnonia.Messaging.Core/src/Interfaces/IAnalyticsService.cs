namespace Valnonia.Messaging.Core.Interfaces
{
    public interface IAnalyticsService
    {
        void TrackSessionEvent(string actionType, string? actionResult = null, string? reason = null);
        void TrackCrashEvent(string element, string actionType, string actionResult);
        void TrackEvent(string element, string actionType);

        /// <summary>
        /// Events tracked before this call are queued and posted once the page registers.
        /// </summary>
        void RegisterAnalyticsHandler(IWebMessageService webMessageService);
    }
}
