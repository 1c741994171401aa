using System;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Core.Resources;
using Valnonia.Messaging.Interfaces;
using MessageBoxButton = System.Windows.MessageBoxButton;

namespace Valnonia.Messaging.UI;

/// <summary>
/// Modal window that shows a screenshot with a pen to draw on it. Confirm returns the image with
/// its drawing as a PNG data URL in AnnotatedImage.
/// </summary>
public partial class AnnotationWindow : Window, IAnnotationWindow
{
    private static readonly ILogger Logger = Log.ForContext<AnnotationWindow>();
    private readonly BitmapSource screenshot;
    private readonly IAnalyticsService analyticsService;

    /// <summary>
    /// The bitmap is copied here, because the caller disposes it once the dialog has closed.
    /// </summary>
    public AnnotationWindow(System.Drawing.Bitmap bitmap, IAnalyticsService analyticsService)
    {
        InitializeComponent();
        this.analyticsService = analyticsService;

        using (var stream = new MemoryStream())
        {
            bitmap.Save(stream, ImageFormat.Png);
            stream.Position = 0;
            screenshot = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
        }

        // Sized in pixels rather than from the image DPI, so ink and image share one coordinate
        // space when the result is rendered.
        ScreenshotImage.Source = screenshot;
        CanvasGrid.Width = screenshot.PixelWidth;
        CanvasGrid.Height = screenshot.PixelHeight;
    }

    public string AnnotatedImage { get; private set; } = string.Empty;

    Valnonia.Messaging.Core.Enums.WindowState IWindow.WindowState { get => (Valnonia.Messaging.Core.Enums.WindowState)WindowState; set => WindowState = (System.Windows.WindowState)value; }
    Valnonia.Messaging.Core.Enums.Visibility IWindow.Visibility { get => (Valnonia.Messaging.Core.Enums.Visibility)Visibility; set => Visibility = (System.Windows.Visibility)value; }

    private void ConfirmButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var visual = new DrawingVisual();
            using (var context = visual.RenderOpen())
            {
                context.DrawImage(screenshot, new Rect(0, 0, screenshot.PixelWidth, screenshot.PixelHeight));
                AnnotationCanvas.Strokes.Draw(context);
            }
            var rendered = new RenderTargetBitmap(screenshot.PixelWidth, screenshot.PixelHeight, 96, 96, PixelFormats.Pbgra32);
            rendered.Render(visual);

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(rendered));
            using var stream = new MemoryStream();
            encoder.Save(stream);
            AnnotatedImage = "data:image/png;base64," + Convert.ToBase64String(stream.ToArray());
        }
        catch (Exception ex)
        {
            // The window stays open so the user can retry or cancel.
            Logger.Error(ex, "Failed to encode the annotated image.");
            MessageBox.Show(this, string.Format(CultureInfo.CurrentUICulture, Strings.AnnotationWindow_EncodeError_Format, ex.Message), Title, MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        TrackEvent("annotation_confirmed");
        DialogResult = true;
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        TrackEvent("annotation_cancelled");
        DialogResult = false;
    }

    /// <summary>
    /// An analytics failure is logged and must not stop the snippet flow.
    /// </summary>
    private void TrackEvent(string action)
    {
        try
        {
            analyticsService.TrackEvent("screen_capture_annotate", action);
        }
        catch (Exception ex)
        {
            Logger.Warning(ex, "Failed to track {Action} event.", action);
        }
    }
}
