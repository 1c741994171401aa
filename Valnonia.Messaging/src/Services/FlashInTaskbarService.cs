/*
 * Flashes a named window's taskbar button to draw attention, running on the UI thread through the
 * dispatcher. Flash looks the window up by name and returns early when it is missing, already
 * active or hidden from the taskbar. Otherwise it passes the window's Win32 handle to the native
 * FlashWindowEx wrapper. Only WPF Window instances can flash; other IWindow implementations pass
 * the first checks and then do nothing, with no log.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Services
{
    /// <summary>
    /// Flashes window items in taskbar to attract user focus.
    /// </summary>
    public class FlashInTaskbarService : IFlashInTaskbarService
    {
        private readonly IApplicationWindowProvider windowProvider;
        private readonly IDispatcherService dispatcherService;
        private readonly INativeWindowApi nativeWindowApi;

        /// <summary>
        /// Win32 flag that flashes the taskbar button.
        /// </summary>
        private const uint FLASHW_TRAY = 0x00000002;
        /// <summary>
        /// Win32 flag that keeps flashing until the window comes to the foreground. Combined with
        /// FLASHW_TRAY below it gives 0x0E.
        /// </summary>
        private const uint FLASHW_TIMERNOFG = 0x0000000C;

        private static readonly ILogger Logger = Log.ForContext<FlashInTaskbarService>();

        public FlashInTaskbarService(
            IApplicationWindowProvider windowProvider,
            IDispatcherService dispatcherService,
            INativeWindowApi nativeWindowApi)
        {
            this.windowProvider = windowProvider;
            this.dispatcherService = dispatcherService;
            this.nativeWindowApi = nativeWindowApi;
        }

        public void Flash(string windowName)
        {
            dispatcherService.Invoke(() =>
            {
                IWindow? window = windowProvider.GetWindowByName(windowName);
                if (window is null)
                {
                    Logger.Warning("Window '{WindowName}' not found.", windowName);
                    return;
                }

                // An active window already has the user's attention, so it is not flashed.
                if (window.IsActive)
                {
                    Logger.Debug("Window '{WindowName}' is already active. No flash needed.", windowName);
                    return;
                }

                if (window is Window wpfWindow)
                {
                    if (!wpfWindow.ShowInTaskbar)
                    {
                        Logger.Warning("Window '{WindowName}' is not shown in taskbar.", windowName);
                        return;
                    }

                    var hWnd = new WindowInteropHelper(wpfWindow).Handle;
                    // A zero handle means the Win32 window has not been created, so there is
                    // nothing to flash.
                    if (hWnd != IntPtr.Zero)
                    {
                        Logger.Information("Flashing window '{WindowName}' in taskbar.", windowName);
                        // The count of uint.MaxValue is in effect unbounded, because the timer
                        // flag stops the flashing when the window reaches the foreground. A
                        // timeout of 0 uses the default cursor blink rate.
                        nativeWindowApi.FlashWindowEx(hWnd, FLASHW_TRAY | FLASHW_TIMERNOFG, uint.MaxValue, 0);
                    }
                    else
                    {
                        Logger.Warning("Handle is zero for window '{WindowName}'.", windowName);
                    }
                }
            });
        }
    }
}
