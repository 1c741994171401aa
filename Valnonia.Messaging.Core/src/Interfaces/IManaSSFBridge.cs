/*
 * Declares how the app pushes events into the web page. IClientReadyState exposes a read-only
 * ready flag, and IClientReadyReceiver makes that flag settable. IManaSSFBridge adds an
 * initial-load flag and one method per kind of event sent to the page, from activity and links to
 * toasts, window bounds and mini view changes.
 */
using Valnonia.Messaging.Core.Application.DTOs.Notification;

namespace Valnonia.Messaging.Core.Interfaces
{
    public interface IClientReadyState
    {
        bool IsClientReady { get; }
    }

    public interface IClientReadyReceiver : IClientReadyState
    {
        /// <summary>
        /// Hides the read-only IsClientReady with a settable property of the same name. Code
        /// holding only an IClientReadyState can read the flag, while a holder of the receiver can
        /// also set it.
        /// </summary>
        new bool IsClientReady { get; set; }
    }

    /// <summary>
    /// Calls from the app into the page's manaSSF callbacks.
    /// </summary>
    public interface IManaSSFBridge : IClientReadyReceiver, IClientReadyState
    {
        /// <summary>
        /// Redeclared so the bridge has one settable IsClientReady; a single public property on the
        /// implementing class satisfies all three declarations.
        /// </summary>
        new bool IsClientReady { get; set; }
        /// <summary>
        /// MainWindow sets this to true in every successful NavigationCompleted, not only the
        /// first.
        /// </summary>
        bool IsInitialLoadComplete { get; set; }
        void StartActivity(int threshold);
        Task SendActivity(uint idleTimeInMs);
        Task SendProtocol(string uri);
        Task SendPhoneNumber(string uri);
        Task SendPresenceStatus(string status);
        Task SendScreenSnippet(string screenSnippet);
        Task SendWriteImageToClipboard(string sourceUri);
        Task SendToastClick(int? toastId, IToastNotificationViewModel toastData);
        Task SendCallNotificationCallback(int toastId, string action, ICallNotificationViewModel toastData);
        Task SendBoundChanges(int x, int y, uint width, uint height, string windowName);
        Task SendMiniViewChange(bool isMiniViewEnabled);
    }
}
