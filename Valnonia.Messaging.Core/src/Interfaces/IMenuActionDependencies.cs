/*
 * Declares both sides of the main window's menu and shortcut handling. IMenuActionDependencies
 * holds the actions that the hamburger menu and shortcuts call. IMenuActionWebView holds the web
 * view operations, which MainWindow supplies through a WebViewAdapter.
 */
namespace Valnonia.Messaging.Core.Interfaces
{
    /// <summary>
    /// The menu and shortcut actions of the main window.
    /// </summary>
    public interface IMenuActionDependencies
    {
        /// <summary>
        /// MainWindow passes lower-case names here: undo, redo, cut, copy, paste, delete and
        /// selectall.
        /// </summary>
        void ExecuteEditCommand(string command);
        /// <summary>
        /// MainWindow passes reload, resetzoom, zoomin and zoomout from its View menu.
        /// </summary>
        void ExecuteViewCommand(string command);
        void NavigateToPodUrl();
        void ToggleClient2Daily();
        void PasteAsPlainText();
        void ToggleDevTools();
        void ToggleAutoLaunchOnStartup();
        void ToggleFlashNotificationInTaskbar();
        void ToggleMinimizeOnClose();
        void ToggleAlwaysOnTop();
        void ToggleHardwareAcceleration();
        void ToggleMiniView();
        void ToggleFullscreen();
        void ApplyAlwaysOnTop();
        void OpenDownloadsDialog();
        Task DownloadLogsAsync();
        void OpenCrashDumpsFolder();
    }

    /// <summary>
    /// MainWindow hands a WebViewAdapter to INetworkErrorService.Initialize as this type, so the
    /// error service can navigate without depending on the WPF control.
    /// </summary>
    public interface IMenuActionWebView
    {
        void Undo();
        void Redo();
        void Cut();
        void Copy();
        void Paste();
        void SelectAll();
        Task ExecuteScriptAsync(string script);
        void ZoomIn();
        void ZoomOut();
        void ResetZoom();
        void OpenDevToolsWindow();
        void OpenDefaultDownloadDialog();
        void PasteAsPlainText();
        void Navigate(string url);
    }
}
