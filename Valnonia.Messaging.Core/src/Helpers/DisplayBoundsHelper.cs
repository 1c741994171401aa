/*
 * Checks and adjusts saved window rectangles against a list of displays. A rectangle is matched to
 * a display by how much it overlaps the display's full Bounds, while validity and clamping use the
 * display's WorkArea. ConstrainBoundsToCurrentDisplay finds the displays under the current and
 * proposed rectangles. It then clamps the proposed rectangle into the current work area, or
 * recentres it there if it would land elsewhere. All members are static and share no state.
 */
using Valnonia.Messaging.Core.Application.DTOs.Common;
using Valnonia.Messaging.Core.Application.DTOs.Settings;

namespace Valnonia.Messaging.Core.Helpers
{
    /// <summary>
    /// Pure helpers for keeping saved window bounds usable across the current display layout.
    /// </summary>
    public static class DisplayBoundsHelper
    {
        /// <summary>
        /// True when the rectangle shares positive area with at least one work area; touching an
        /// edge only, a null list, or displays without a WorkArea all give false.
        /// </summary>
        public static bool IsValidBounds(Rect bounds, IReadOnlyList<DisplayModel> displays)
        {
            if (displays == null) return false;
            foreach (var display in displays)
            {
                if (display.WorkArea is Rect workArea && OverlapArea(workArea, bounds) > 0)
                {
                    return true;
                }
            }
            return false;
        }

        public static Rect ConstrainBoundsToCurrentDisplay(Rect currentBounds, Rect newBounds, IReadOnlyList<DisplayModel> displays)
        {
            var currentDisplay = GetDisplayMatching(currentBounds, displays);
            var newDisplay = GetDisplayMatching(newBounds, displays);
            // With no work area for the current display there is nothing to clamp against, so the
            // proposed rectangle comes back unchanged.
            if (currentDisplay?.WorkArea is not Rect workArea) return newBounds;

            double width = Math.Min(workArea.Width, newBounds.Width);
            double height = Math.Min(workArea.Height, newBounds.Height);

            // A move onto another display, or onto none, is undone by centring the clamped size on
            // the current work area: an 800x600 window in a 1920x1040 area at 0,0 lands at
            // 560,220.
            if (!SameDisplay(currentDisplay, newDisplay))
            {
                return new Rect(
                    Math.Round(workArea.X + ((workArea.Width - width) / 2)),
                    Math.Round(workArea.Y + ((workArea.Height - height) / 2)),
                    width,
                    height);
            }

            // The upper limit uses the unclamped width, so an oversized window pins to the left
            // edge; with area 0..1920, width 400 and X 1800, X becomes min(1520, 1800) = 1520.
            double x = Math.Max(workArea.X, Math.Min(workArea.X + workArea.Width - newBounds.Width, newBounds.X));
            double y = Math.Max(workArea.Y, Math.Min(workArea.Y + workArea.Height - newBounds.Height, newBounds.Y));

            return new Rect(x, y, width, height);
        }

        private static DisplayModel? GetDisplayMatching(Rect bounds, IReadOnlyList<DisplayModel> displays)
        {
            if (displays == null || displays.Count == 0) return null;

            DisplayModel? bestDisplay = null;
            double maxOverlap = 0;
            foreach (var display in displays)
            {
                if (display.Bounds is Rect displayBounds)
                {
                    double overlap = OverlapArea(displayBounds, bounds);
                    // Starting from zero with a strict comparison means a display with no overlap
                    // is never picked here, and on a tie the earliest display wins.
                    if (overlap > maxOverlap)
                    {
                        maxOverlap = overlap;
                        bestDisplay = display;
                    }
                }
            }

            if (bestDisplay != null) return bestDisplay;

            // When nothing overlaps, the display with the nearest centre by squared distance is
            // chosen; the result is still null if no display has Bounds.
            double centerX = bounds.X + (bounds.Width / 2);
            double centerY = bounds.Y + (bounds.Height / 2);
            double bestDistance = double.MaxValue;
            foreach (var display in displays)
            {
                if (display.Bounds is Rect displayBounds)
                {
                    double displayCenterX = displayBounds.X + (displayBounds.Width / 2);
                    double displayCenterY = displayBounds.Y + (displayBounds.Height / 2);
                    double dx = displayCenterX - centerX;
                    double dy = displayCenterY - centerY;
                    double distance = (dx * dx) + (dy * dy);
                    if (distance < bestDistance)
                    {
                        bestDistance = distance;
                        bestDisplay = display;
                    }
                }
            }

            return bestDisplay;
        }

        private static bool SameDisplay(DisplayModel? a, DisplayModel? b)
        {
            if (a == null || b == null) return false;
            // Ids decide only when both are non-empty; otherwise the Index is compared.
            if (!string.IsNullOrEmpty(a.Id) && !string.IsNullOrEmpty(b.Id))
            {
                return a.Id == b.Id;
            }
            return a.Index == b.Index;
        }

        private static double OverlapArea(Rect a, Rect b)
        {
            double x1 = Math.Max(a.X, b.X);
            double y1 = Math.Max(a.Y, b.Y);
            double x2 = Math.Min(a.X + a.Width, b.X + b.Width);
            double y2 = Math.Min(a.Y + a.Height, b.Y + b.Height);

            double width = x2 - x1;
            double height = y2 - y1;

            if (width <= 0 || height <= 0) return 0;

            return width * height;
        }
    }
}
