using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading.Tasks;
using System.Windows.Forms;
using Serilog;

namespace Valnonia.Messaging.Services;

/// <summary>
/// Saves a screenshot of the primary screen, or of every screen, as a PNG file.
/// </summary>
public class ScreenCaptureService
{
    private static readonly ILogger Logger = Log.ForContext<ScreenCaptureService>();

    /// <summary>
    /// With allScreens the image covers the whole virtual screen, so monitors left of or above
    /// the primary one are included. Returns false, after logging, when the capture or the write
    /// fails.
    /// </summary>
    public Task<bool> CaptureScreenAsync(string filePath, bool allScreens)
    {
        return Task.Run(() =>
        {
            try
            {
                var bounds = allScreens ? SystemInformation.VirtualScreen : Screen.PrimaryScreen!.Bounds;
                using var bitmap = new Bitmap(bounds.Width, bounds.Height, PixelFormat.Format32bppArgb);
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
                }
                bitmap.Save(filePath, ImageFormat.Png);
                Logger.Information("Screen captured ({Width}x{Height}) to {Path}", bounds.Width, bounds.Height, filePath);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to capture the screen to {Path}", filePath);
                return false;
            }
        });
    }
}
