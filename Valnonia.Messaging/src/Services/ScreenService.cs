/*
 * Reports display geometry to the rest of the app in device-independent units: work areas for the
 * main window, for a given window, for a 1-based screen index or for a device name, plus a list of
 * every screen. Window-based lookups go through DpiHelper. Screen-based lookups read WinForms
 * Screen data in physical pixels and divide it by the per-monitor factor from GetDpiScale. Bounds
 * checks hand a fresh GetScreens list to DisplayBoundsHelper. Lookups that find nothing fall back
 * to the main window's work area, or to the primary screen size when there is no main window.
 */
using Valnonia.Messaging.Core.Application.DTOs.Common;
using Valnonia.Messaging.Core.Application.DTOs.Settings;
using Valnonia.Messaging.Core.Helpers;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Valnonia.Messaging.Services;

public class ScreenService : IScreenService
{
    public double GetWorkAreaHeight()
    {
        // With no application or main window there is nothing to measure, so this returns the full
        // primary screen height rather than a work area.
        if (Application.Current?.MainWindow == null)
            return SystemParameters.PrimaryScreenHeight;

        return DpiHelper.GetWorkArea(Application.Current.MainWindow).Height;
    }

    public Core.Application.DTOs.Common.Rect GetWorkArea()
    {
        // Same fallback as above: origin 0,0 and the full primary screen size, so space taken by
        // the taskbar is not excluded.
        if (Application.Current?.MainWindow == null)
            return new Core.Application.DTOs.Common.Rect(0, 0, SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight);

        var workArea = DpiHelper.GetWorkArea(Application.Current.MainWindow);
        return new Core.Application.DTOs.Common.Rect(workArea.X, workArea.Y, workArea.Width, workArea.Height);
    }

    public Core.Application.DTOs.Common.Rect GetWorkArea(IWindow window)
    {
        // Only a WPF Window can be measured; any other IWindow implementation gets the main
        // window's work area instead.
        if (window is Window wpfWindow)
        {
            var workArea = DpiHelper.GetWorkArea(wpfWindow);
            return new Core.Application.DTOs.Common.Rect(workArea.X, workArea.Y, workArea.Width, workArea.Height);
        }
        return GetWorkArea();
    }

    public Core.Application.DTOs.Common.Rect GetWorkArea(int screenIndex)
    {
        var screens = System.Windows.Forms.Screen.AllScreens;
        // screenIndex is 1-based, matching DisplayModel.Index from GetScreens: 2 selects
        // AllScreens[1], and 0, a negative value or a value past the last screen falls back to
        // GetWorkArea().
        int index = screenIndex - 1;
        if (index >= 0 && index < screens.Length)
        {
            var screen = screens[index];
            // A working area 2880 physical pixels wide on a monitor whose factor is 1.5 becomes
            // 2880 / 1.5 = 1920 DIPs wide; X and Y use their own factors.
            var dpi = GetDpiScale(screen);
            // Convert physical pixels to DIPs for logical calculations
            return new Core.Application.DTOs.Common.Rect(
                screen.WorkingArea.X / dpi.X,
                screen.WorkingArea.Y / dpi.Y,
                screen.WorkingArea.Width / dpi.X,
                screen.WorkingArea.Height / dpi.Y);
        }
        return GetWorkArea();
    }

    public Core.Application.DTOs.Common.Rect GetWorkArea(string displayId)
    {
        var screens = System.Windows.Forms.Screen.AllScreens;
        // Matches the full WinForms device name exactly and case-sensitively; if nothing matches,
        // a numeric string such as "2" is then tried as a 1-based index.
        var screen = screens.FirstOrDefault(s => s.DeviceName == displayId);
        if (screen != null)
        {
            var dpi = GetDpiScale(screen);
            return new Core.Application.DTOs.Common.Rect(
                screen.WorkingArea.X / dpi.X,
                screen.WorkingArea.Y / dpi.Y,
                screen.WorkingArea.Width / dpi.X,
                screen.WorkingArea.Height / dpi.Y);
        }

        // Fallback: Try to parse as index if it's a number
        if (int.TryParse(displayId, out int idx)) return GetWorkArea(idx);

        return GetWorkArea();
    }

    public int GetScreenCount()
    {
        return System.Windows.Forms.Screen.AllScreens.Length;
    }

    public IEnumerable<DisplayModel> GetScreens()
    {
        var screens = System.Windows.Forms.Screen.AllScreens;
        // Index is i + 1 so it lines up with GetWorkArea(int). Id keeps the full device name that
        // GetWorkArea(string) matches, while Name drops the \\.\ prefix. The Select is deferred,
        // so DPI factors are read again each time the result is enumerated.
        return screens.Select((s, i) =>
        {
            // Convert physical pixels to DIPs for logical calculations
            var dpi = GetDpiScale(s);
            return new DisplayModel
            {
                Id = s.DeviceName,
                Name = s.DeviceName.Replace(@"\\.\", string.Empty),
                IsPrimary = s.Primary,
                Index = i + 1,
                Bounds = new Core.Application.DTOs.Common.Rect(
                s.Bounds.X / dpi.X, s.Bounds.Y / dpi.Y,
                s.Bounds.Width / dpi.X, s.Bounds.Height / dpi.Y),
                WorkArea = new Core.Application.DTOs.Common.Rect(
                s.WorkingArea.X / dpi.X, s.WorkingArea.Y / dpi.Y,
                s.WorkingArea.Width / dpi.X, s.WorkingArea.Height / dpi.Y)
            };
        });
    }

    public bool IsValidBounds(Core.Application.DTOs.Common.Rect bounds)
    {
        // Builds a fresh screen list on every call, so displays added or removed since the last
        // call are taken into account.
        return DisplayBoundsHelper.IsValidBounds(bounds, GetScreens().ToList());
    }

    public Core.Application.DTOs.Common.Rect ConstrainBoundsToCurrentDisplay(Core.Application.DTOs.Common.Rect currentBounds, Core.Application.DTOs.Common.Rect newBounds)
    {
        return DisplayBoundsHelper.ConstrainBoundsToCurrentDisplay(currentBounds, newBounds, GetScreens().ToList());
    }

    private Point GetDpiScale(System.Windows.Forms.Screen screen)
    {
        // Takes the scale factor of the monitor nearest the screen's top-left corner in physical
        // coordinates; with MONITOR_DEFAULTTONEAREST a point that falls outside every monitor
        // still resolves to one.
        return DpiHelper.GetDpiScaleFactor(
            DpiHelper.MonitorFromPoint(
                new DpiHelper.POINT { x = screen.Bounds.X, y = screen.Bounds.Y },
                DpiHelper.MONITOR_DEFAULTTONEAREST));
    }
}
