/*
 * Window services: look up open windows by name, bring a named window to the front, flash it in
 * the taskbar, switch fullscreen and mini view, and show message boxes. INativeWindowApi lists the
 * Win32 calls used for foreground focus and taskbar flashing.
 */
namespace Valnonia.Messaging.Core.Interfaces
{
    /// <summary>
    /// The app's open windows; a window's name is its Tag.
    /// </summary>
    public interface IApplicationWindowProvider
    {
        IEnumerable<IWindow> GetAllWindows();
        /// <summary>
        /// The result is nullable, so callers must handle a name that matches no window.
        /// </summary>
        IWindow? GetWindowByName(string name);
    }

    public interface IBringToFrontService
    {
        /// <summary>
        /// source names what asked for the move, such as "activate" or "toast-click" from the
        /// handlers; windowName is "main" for the main window.
        /// </summary>
        void BringToFront(string windowName, string source);
    }

    public interface IFlashInTaskbarService
    {
        void Flash(string windowName);
    }

    public interface IMenuActionWindow : IWindow
    {
        Enums.WindowState LastWindowState { get; }
    }

    public interface IFullscreenManager
    {
        bool IsFullscreen { get; }
        void ToggleFullscreen();
        void ExitFullscreen();
    }

    public interface IMiniViewService
    {
        bool IsMiniViewEnabled { get; }
        bool IsMiniViewFeatureEnabled { get; }
        void ActivateMiniView();
        void DeactivateMiniView();
        void SetMiniViewEnabled(bool enabled);
        void SetMiniViewFeatureEnabled(bool enabled);
    }

    public interface INativeWindowApi
    {
        IntPtr GetForegroundWindow();
        uint GetCurrentThreadId();
        uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);
        bool AttachThreadInput(uint idAttach, uint idAttachTo, bool attach);
        bool SetForegroundWindow(IntPtr hWnd);
        bool FlashWindowEx(IntPtr hWnd, uint flags, uint count, uint timeout);
    }

    public interface IMessageBoxService
    {
        MessageBoxResult Show(string message, string title, MessageBoxButton buttons, MessageBoxIcon icon);
    }
}
