namespace Valnonia.Messaging.Core.Interfaces
{
    public interface INetworkErrorService
    {
        void Initialize(INetworkErrorView view, IMenuActionWebView navigator);
        void RecordNavigationTarget(string? uri);
        void ShowNetworkError(string? errorCode);
        void HandleNavigationSucceeded();
        void Retry();
    }

    /// <summary>
    /// The overlay shown over the web view while the pod cannot be reached.
    /// </summary>
    public interface INetworkErrorView
    {
        void ShowError(string? errorCode);
        void Hide();
    }

    public interface IPodReachabilityChecker
    {
        Task<bool> IsReachableAsync(string podUrl, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Follows the web view's navigations and new-window requests.
    /// </summary>
    public interface INavigationService
    {
        /// <summary>
        /// Takes the web view's navigation-starting, new-window and content-loading events; the
        /// arguments are the web view's own event types.
        /// </summary>
        void HandleWebViewEvent(object? sender, EventArgs e);
    }

    /// <summary>
    /// Answers the web view's permission requests from the settings.
    /// </summary>
    public interface IPermissionRequestHandler
    {
        /// <summary>
        /// Takes the web view's permission-requested event; the arguments are the web view's own
        /// event type.
        /// </summary>
        void HandlePermissionRequested(object? sender, EventArgs e);
    }
}
