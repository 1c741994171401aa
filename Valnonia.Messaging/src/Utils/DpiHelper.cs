using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace Valnonia.Messaging.Utils;

/// <summary>
/// Helper class for DPI-related calculations and screen operations.
/// Provides methods to get DPI-aware bounds and information.
/// </summary>
public static class DpiHelper
{
    /// <summary>
    /// Gets the monitor for the specified window.
    /// </summary>
    /// <param name="hwnd">Window handle</param>
    /// <param name="dwFlags">Flags</param>
    /// <returns>Handle to the monitor</returns>
    [DllImport("user32.dll", EntryPoint = "MonitorFromWindow")]
    public static extern nint MonitorFromWindow(nint hwnd, uint dwFlags);

    /// <summary>
    /// Gets the monitor containing the specified point.
    /// </summary>
    /// <param name="pt">A Point to monitor</param>
    /// <param name="dwFlags">Flags</param>
    /// <returns>Handle to the monitor</returns>
    [DllImport("user32.dll", EntryPoint = "MonitorFromPoint")]
    public static extern nint MonitorFromPoint(POINT pt, uint dwFlags);

    /// <summary>
    /// Gets monitor information including user and work areas.
    /// </summary>
    /// <param name="hMonitor">Monitor handle</param>
    /// <param name="lpmi">MONITORINFO structure to fill</param>
    /// <returns>True if successful</returns>
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    private static extern bool GetMonitorInfo(nint hMonitor, ref MONITORINFO lpmi);

    /// <summary>
    /// Gets the DPI for a monitor.
    /// </summary>
    /// <param name="hmonitor">Handle to monitor</param>
    /// <param name="dpiType">Type of DPI requested</param>
    /// <param name="dpiX">X DPI output</param>
    /// <param name="dpiY">Y DPI output</param>
    /// <returns>HRESULT</returns>
    [DllImport("shcore.dll")]
    private static extern int GetDpiForMonitor(
        nint hmonitor,
        MonitorDpiType dpiType,
        out uint dpiX,
        out uint dpiY
    );

    /// <summary>
    /// Tells MonitorFromWindow to return the nearest monitor when the window is on none of them, so
    /// a handle always comes back.
    /// </summary>
    internal const int MONITOR_DEFAULTTONEAREST = 2;

    /// <summary>
    /// Gets the DPI-aware work area for the specified window.
    /// Falls back to primary display work area if the window has no handle yet.
    /// </summary>
    /// <param name="referenceWindow">The window to get work area for</param>
    /// <returns>Work area rectangle accounting for taskbar and DPI</returns>
    public static Rect GetWorkArea(Window referenceWindow)
    {
        // A WindowInteropHelper does not create the native window; the handle is zero until the
        // window has been shown or its handle created.
        var windowInteropHelper = new WindowInteropHelper(referenceWindow);
        var hWnd = windowInteropHelper.Handle;

        // If window not yet created, use primary screen work area
        if (hWnd == IntPtr.Zero)
        {
            // This is the primary monitor's work area in device-independent units, so it may
            // differ from the monitor the window later opens on.
            return SystemParameters.WorkArea;
        }

        // Get the monitor containing the window
        var hMonitor = MonitorFromWindow(hWnd, MONITOR_DEFAULTTONEAREST);

        // Get monitor info
        var monitorInfo = new MONITORINFO { cbSize = Marshal.SizeOf(typeof(MONITORINFO)) };
        // The return value is ignored, so on failure rcWork stays zeroed and the result is an
        // empty rectangle at 0,0.
        GetMonitorInfo(hMonitor, ref monitorInfo);

        // Get DPI scale factor
        var dpiScale = GetDpiScaleFactor(referenceWindow);

        // Return work area adjusted for DPI
        return new Rect(
            monitorInfo.rcWork.left / dpiScale.X,
            monitorInfo.rcWork.top / dpiScale.Y,
            (monitorInfo.rcWork.right - monitorInfo.rcWork.left) / dpiScale.X,
            (monitorInfo.rcWork.bottom - monitorInfo.rcWork.top) / dpiScale.Y
        );
    }

    /// <summary>
    /// Gets the DPI scale factor for the monitor containing the specified window.
    /// </summary>
    /// <param name="window">Window to check</param>
    /// <returns>Point where X is horizontal scale and Y is vertical scale (1.0 = 100%, 1.5 = 150%, etc.)</returns>
    public static Point GetDpiScaleFactor(Window window)
    {
        // VisualTreeHelper.GetDpi is tried first; the scale on the composition target is used only
        // when it throws or reports a non-positive scale.
        try
        {
            var dpiScale = VisualTreeHelper.GetDpi(window);

            // A zero scale here would turn the divisions in GetWorkArea into infinities.
            if (dpiScale.DpiScaleX > 0 && dpiScale.DpiScaleY > 0)
            {
                return new Point(dpiScale.DpiScaleX, dpiScale.DpiScaleY);
            }
        }
        catch
        {
            // Ignore
        }

        // With no handle yet, FromHwnd finds no source and the method falls through to 1.0, 1.0.
        var source = HwndSource.FromHwnd(new WindowInteropHelper(window).Handle);
        if (source?.CompositionTarget != null)
        {
            var transformToDevice = source.CompositionTarget.TransformToDevice;
            // M11 and M22 hold the horizontal and vertical device scale, e.g. 1.5 at 144 DPI.
            return new Point(transformToDevice.M11, transformToDevice.M22);
        }

        // 1.0 means 96 DPI, so callers treat device pixels as device-independent units.
        return new Point(1.0, 1.0);
    }

    /// <summary>
    /// Gets the DPI scale factor for a given monitor.
    /// </summary>
    /// <param name="hMonitor">Monitor handle</param>
    /// <returns>DPI scale factor (1.0 = 100%, 1.5 = 150%, etc.)</returns>
    public static Point GetDpiScaleFactor(IntPtr hMonitor)
    {
        // A zero handle would make GetDpiForMonitor fail, so the unscaled default is returned at
        // once.
        if (hMonitor == IntPtr.Zero)
            return new Point(1.0, 1.0);

        // The catch covers a missing shcore.dll or export, where the P/Invoke throws instead of
        // returning an HRESULT.
        try
        {
            var hresult = GetDpiForMonitor(
                hMonitor,
                MonitorDpiType.MDT_EFFECTIVE_DPI,
                out uint dpiX,
                out uint dpiY
            );

            if (hresult == 0) // S_OK
            {
                // 96 DPI is 100%, so 120 gives 1.25 and 144 gives 1.5.
                return new Point(dpiX / 96.0, dpiY / 96.0);
            }
        }
        catch
        {
            // DPI API not available or failed
        }

        // Any failing HRESULT also ends here, so callers never see an error, only a scale of 1.0.
        return new Point(1.0, 1.0);
    }

    /// <summary>
    /// Monitor information structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    private struct MONITORINFO
    {
        /// <summary>
        /// Size of the structure in bytes.
        /// </summary>
        public int cbSize;

        /// <summary>
        /// Rectangle describing the monitor's bounds.
        /// </summary>
        public RECT rcMonitor;

        /// <summary>
        /// Rectangle describing the monitor's work area (excluding taskbars, etc.).
        /// </summary>
        public RECT rcWork;

        /// <summary>
        /// Flags.
        /// </summary>
        public uint dwFlags;
    }

    /// <summary>
    /// Monitor DPI type.
    /// </summary>
    private enum MonitorDpiType
    {
        /// <summary>
        /// Effective DPI - recommended for most scenarios.
        /// </summary>
        MDT_EFFECTIVE_DPI = 0,
        /// <summary>
        /// Angular DPI - rarely used, for 3D rendering.
        /// </summary>
        MDT_ANGULAR_DPI = 1,
        /// <summary>
        /// Raw DPI - rarely used, for debugging.
        /// </summary>
        MDT_RAW_DPI = 2,
        /// <summary>
        /// Default DPI type.
        /// </summary>
        MDT_DEFAULT = MDT_EFFECTIVE_DPI
    }

    /// <summary>
    /// Represents a point on the screen (X, Y) coordinates.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        /// <summary>
        /// The x-coordinate of the point.
        /// </summary>
        public int x;
        /// <summary>
        /// The y-coordinate of the point.
        /// </summary>
        public int y;
    }

    /// <summary>
    /// Represents a rectangle (bounding box) with left, top, right, and bottom coordinates.
    /// Used internally for window placement and screen metrics.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct RECT
    {
        /// <summary>
        /// The x-coordinate of the upper-left corner of the rectangle.
        /// </summary>
        public int left;
        /// <summary>
        /// The y-coordinate of the upper-left corner of the rectangle.
        /// </summary>
        public int top;
        /// <summary>
        /// The x-coordinate of the lower-right corner of the rectangle.
        /// </summary>
        public int right;
        /// <summary>
        /// The y-coordinate of the lower-right corner of the rectangle.
        /// </summary>
        public int bottom;
    }
}
