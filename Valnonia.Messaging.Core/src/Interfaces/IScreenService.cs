using System.Collections.Generic;
using Valnonia.Messaging.Core.Application.DTOs.Common;
using Valnonia.Messaging.Core.Application.DTOs.Settings;

namespace Valnonia.Messaging.Core.Interfaces;

/// <summary>
/// Service for screen and multi-monitor management
/// </summary>
public interface IScreenService
{
    /// <summary>
    /// Height of the work area only, which excludes areas reserved by the system such as the
    /// taskbar, so it may be less than the full screen height.
    /// </summary>
    double GetWorkAreaHeight();

    /// <summary>
    /// Work area of the screen chosen without a window; callers that know their window should use
    /// the overload taking it.
    /// </summary>
    Rect GetWorkArea();

    /// <summary>
    /// Work area of the screen that holds the given window, so windows on a secondary monitor are
    /// sized against that monitor.
    /// </summary>
    Rect GetWorkArea(IWindow window);

    /// <summary>
    /// Gets the work area for a specific screen by index
    /// </summary>
    /// <param name="screenIndex">0-based screen index</param>
    /// <returns>Work area rectangle</returns>
    Rect GetWorkArea(int screenIndex);

    /// <summary>
    /// Gets the work area for a specific screen by display identifier
    /// </summary>
    /// <param name="displayId">Display identifier</param>
    /// <returns>Work area rectangle</returns>
    Rect GetWorkArea(string displayId);

    /// <summary>
    /// Gets the total number of screens
    /// </summary>
    int GetScreenCount();

    /// <summary>
    /// Gets info about all screens
    /// </summary>
    IEnumerable<DisplayModel> GetScreens();

    /// <summary>
    /// Validates if bounds are within any visible screen
    /// </summary>
    bool IsValidBounds(Rect bounds);

    /// <summary>
    /// Constrains bounds to the current display, preventing window movement off-screen.
    /// </summary>
    /// <param name="currentBounds">Current window position</param>
    /// <param name="newBounds">Proposed new position</param>
    /// <returns>Constrained bounds that stay within current display</returns>
    Rect ConstrainBoundsToCurrentDisplay(Rect currentBounds, Rect newBounds);
}
