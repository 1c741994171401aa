/*
 * Brings a named application window to the foreground on the UI thread. BringToFront checks the
 * name, then, through the dispatcher, looks up the window and passes it to BringWpfWindowToFront.
 * That method shows the window, restores it from minimized, activates it and focuses its web view.
 * For a real WPF window whose handle exists, ForceForeground then uses the native window API to
 * make it the foreground window, attaching to the foreground thread's input when that thread is a
 * different one.
 */
using Serilog;
using Valnonia.Messaging.Core.Enums;
using Valnonia.Messaging.Core.Interfaces;
using System;
using System.Windows.Interop;

namespace Valnonia.Messaging.Services
{
    /// <summary>
    /// Brings application windows to the foreground, handling minimized state and focus activation.
    /// </summary>
    public class BringToFrontService : Valnonia.Messaging.Core.Interfaces.IBringToFrontService
    {
        private static readonly ILogger Logger = Serilog.Log.ForContext<BringToFrontService>();

        private readonly IApplicationWindowProvider windowProvider;
        private readonly IDispatcherService dispatcherService;
        private readonly Valnonia.Messaging.Core.Interfaces.INativeWindowApi nativeWindowApi;

        public BringToFrontService(
            IApplicationWindowProvider windowProvider,
            IDispatcherService dispatcherService,
            Valnonia.Messaging.Core.Interfaces.INativeWindowApi nativeWindowApi
        )
        {
            this.windowProvider = windowProvider;
            this.dispatcherService = dispatcherService;
            this.nativeWindowApi = nativeWindowApi;
        }

        public void BringToFront(string windowName, string source)
        {
            // Null or empty names are rejected before dispatching, so no UI work is queued for
            // them.
            if (string.IsNullOrEmpty(windowName))
            {
                Logger.Warning("BringToFront called with a null or empty window name.");
                return;
            }

            // Invoke runs the lambda on the UI thread and blocks the caller until it finishes, so
            // the window is already handled when BringToFront returns.
            dispatcherService.Invoke(() =>
            {
                Logger.Information(
                    "Bringing window '{WindowName}' to front. Source: {Source}",
                    windowName,
                    source
                );

                IWindow window = windowProvider.GetWindowByName(windowName);

                if (window != null)
                {
                    BringWpfWindowToFront(window);
                }
                else
                {
                    Logger.Warning(
                        "BringToFront: Window '{WindowName}' not found among managed WPF windows.",
                        windowName
                    );
                }
            });
        }

        private void BringWpfWindowToFront(Valnonia.Messaging.Core.Interfaces.IWindow window)
        {
            if (window.Visibility != Visibility.Visible)
            {
                window.Show();
            }

            // A minimized window is restored to its remembered state where one exists. For
            // example, a menu action window that was Maximized comes back maximized rather than
            // Normal.
            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState =
                    window is IMenuActionWindow menuActionWindow
                        ? menuActionWindow.LastWindowState
                        : WindowState.Normal;
            }

            window.Activate();

            // Focus moves into the web content after activation, so keyboard input lands there.
            if (window is IWebViewFocusable webViewFocusable)
            {
                webViewFocusable.FocusWebView();
            }

            // Cast to WPF window safely to get handle for Win32 ForceForeground
            if (window is global::System.Windows.Window wpfWindow)
            {
                IntPtr hWnd = new WindowInteropHelper(wpfWindow).Handle;
                // The handle is zero while the Win32 window has not been created, and in that case
                // the native step is skipped.
                if (hWnd != IntPtr.Zero)
                {
                    ForceForeground(hWnd);
                }
            }
        }

        internal void ForceForeground(IntPtr hWnd)
        {
            try
            {
                IntPtr foregroundWnd = nativeWindowApi.GetForegroundWindow();
                // The window already owns the foreground, so nothing more is done.
                if (foregroundWnd == hWnd)
                {
                    return;
                }

                uint currentThreadId = nativeWindowApi.GetCurrentThreadId();
                uint foregroundThreadId = nativeWindowApi.GetWindowThreadProcessId(
                    foregroundWnd,
                    out _
                );

                // Windows can refuse SetForegroundWindow from a thread that does not own the
                // foreground. Attaching this thread's input to the foreground window's thread
                // around the call is the usual way to get it accepted. Detaching right afterwards
                // splits the two input queues again.
                if (foregroundThreadId != currentThreadId)
                {
                    nativeWindowApi.AttachThreadInput(
                        currentThreadId,
                        foregroundThreadId,
                        true
                    );
                    nativeWindowApi.SetForegroundWindow(hWnd);
                    nativeWindowApi.AttachThreadInput(currentThreadId, foregroundThreadId, false);
                }
                else
                {
                    // This thread already owns the foreground input, so no attaching is needed.
                    nativeWindowApi.SetForegroundWindow(hWnd);
                }
            }
            catch (Exception ex)
            {
                // Native failures are logged with the handle and never rethrown, so the managed
                // Show and Activate steps done earlier still stand.
                Logger.Error(ex, "ForceForeground failed for window handle {Handle}.", hWnd);
            }
        }
    }
}
