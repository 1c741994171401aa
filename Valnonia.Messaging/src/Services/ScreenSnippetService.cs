using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Serilog;
using Valnonia.Messaging.Core.Enums;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Interfaces;
using ISnippetWindowFactory = Valnonia.Messaging.Interfaces.ISnippetWindowFactory;

namespace Valnonia.Messaging.Services;

/// <summary>
/// Captures the screen, lets the user annotate it in a modal window, and sends the result through
/// the bridge.
/// </summary>
public class ScreenSnippetService : Core.Interfaces.IScreenSnippetService
{
    private readonly Core.Interfaces.IDispatcherService dispatcherService;
    private readonly Core.Interfaces.IApplicationWindowProvider windowProvider;
    private readonly ISnippetWindowFactory windowFactory;
    private readonly Core.Interfaces.IManaSSFBridge manaSSFBridge;
    private readonly ScreenCaptureService captureService;
    private readonly Core.Interfaces.IAnalyticsService analyticsService;
    private static readonly ILogger Logger = Log.ForContext<ScreenSnippetService>();

    public ScreenSnippetService(
        Core.Interfaces.IDispatcherService dispatcherService,
        Core.Interfaces.IApplicationWindowProvider windowProvider,
        ISnippetWindowFactory windowFactory,
        Core.Interfaces.IManaSSFBridge manaSSFBridge,
        ScreenCaptureService captureService,
        Core.Interfaces.IAnalyticsService analyticsService)
    {
        this.dispatcherService = dispatcherService;
        this.windowProvider = windowProvider;
        this.windowFactory = windowFactory;
        this.manaSSFBridge = manaSSFBridge;
        this.captureService = captureService;
        this.analyticsService = analyticsService;
    }

    public async Task DoScreenSnippetAsync(bool hideApp)
    {
        // The whole flow runs on the UI dispatcher because it hides and shows windows and opens a
        // modal dialog.
        await dispatcherService.InvokeAsync(async () =>
        {
            var allWindows = windowProvider.GetAllWindows().ToList();
            // Check if an annotation window is already open.
            var annotationWindows = allWindows.OfType<IAnnotationWindow>().ToList();
            if (annotationWindows.Any())
            {
                Logger.Information("Annotation is in progress. Closing existing annotation window(s) before proceeding with screen capture.");
                foreach (var win in annotationWindows)
                    win.Close();

                // Give it a moment to close and unregister itself from the provider
                await Task.Delay(100);
                // The list is re-read so that closed annotation windows are neither chosen as
                // owner nor hidden.
                allWindows = windowProvider.GetAllWindows().ToList();
            }
            // The active window is preferred, then the window tagged "main". The owner may still
            // be null.
            var owner = allWindows.SingleOrDefault(w => w.IsActive);
            owner ??= allWindows.FirstOrDefault(w => w.Tag?.ToString() == "main");

            var hiddenWindows = new List<IWindow>();
            if (hideApp)
            {
                // Hide only windows that are currently visible.
                // This prevents restoring windows that were already hidden.
                hiddenWindows = allWindows.Where(w => w.Visibility == Visibility.Visible).ToList();
                foreach (var win in hiddenWindows)
                    win.Visibility = Visibility.Hidden;

                // This gives hidden windows time to leave the screen, so they do not appear in the
                // capture.
                await Task.Delay(250);
            }
            try
            {
                // 1. Capture the screen to a temporary file to avoid re-encoding artifacts.
                var tempPath = Path.Combine(Path.GetTempPath(), $"CapturedScreenshot_{Guid.NewGuid():N}.png");

                if (await captureService.CaptureScreenAsync(tempPath, true) && File.Exists(tempPath))
                {
                    // 2. Read the file bytes and create a bitmap for the annotation window.
                    var bytes = await File.ReadAllBytesAsync(tempPath);
                    // A GDI+ Bitmap needs its source stream for its lifetime, so a copy is
                    // returned before the stream is disposed. The copy is disposed here once the
                    // dialog has closed.
                    using var bitmap = await Task.Run(() =>
                    {
                        using var ms = new MemoryStream(bytes);
                        using var img = new Bitmap(ms);
                        return new Bitmap(img);
                    });

                    // Clean up the temporary file
                    try { File.Delete(tempPath); }
                    catch (Exception ex) { Logger.Warning(ex, "Failed to delete temporary screenshot: {Path}", tempPath); }

                    // Track screenshot analytics event
                    try
                    {
                        // An analytics failure is logged and must not stop the snippet flow.
                        analyticsService.TrackEvent("screen_capture_annotate", "screenshot_taken");
                    }
                    catch (Exception ex)
                    {
                        Logger.Warning(ex, "Failed to track screenshot_taken event.");
                    }

                    // 3. Create the annotation window.
                    var annotationWindow = windowFactory.CreateAnnotationWindow(bitmap);

                    // Restore hidden windows BEFORE showing annotation window
                    // This ensures the annotation window appears on top and doesn't get buried
                    if (hideApp)
                    {
                        foreach (var win in hiddenWindows) win.Visibility = Visibility.Visible;
                    }

                    // Bring the owner window to the foreground and activate it.
                    if (owner != null)
                    {
                        // Restore the owner window if it was minimized.
                        if (owner.WindowState == WindowState.Minimized)
                            owner.WindowState = (owner as Core.Interfaces.IMenuActionWindow)?.LastWindowState ?? WindowState.Normal;

                        owner.Visibility = Visibility.Visible;
                        owner.Activate();
                    }

                    // Delay showing annotation window to ensure main window is fully activated
                    if (hideApp)
                        await Task.Delay(100);

                    // The owner is set only when it is a WPF Window. Otherwise the dialog has no
                    // owner.
                    annotationWindow.Owner = owner as System.Windows.Window;

                    // ShowDialog is synchronous but blocks this async method until the dialog closes.
                    if (annotationWindow.ShowDialog() == true)
                    {
                        // The annotated image as a base64 string.
                        string base64Data = annotationWindow.AnnotatedImage;

                        // Find and remove the prefix if it exists.
                        var commaIndex = base64Data.IndexOf(',');
                        // This strips a data-URL header such as "data:image/png;base64,". Input
                        // without a comma is sent unchanged.
                        if (commaIndex != -1)
                        {
                            base64Data = base64Data.Substring(commaIndex + 1);
                        }

                        // 4. Send the annotated image back through the bridge
                        await manaSSFBridge.SendScreenSnippet(base64Data);
                        Logger.Information("Annotated screenshot sent back to the web UI.");
                    }
                }
                else
                {
                    Logger.Warning("No screenshot was captured by the ScreenCaptureService.");
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown, so the caller's task always completes normally.
                Logger.Error(ex, "An error occurred during DoScreenSnippetAsync execution.");
            }
            finally
            {
                if (hideApp)
                {
                    // Restore window visibility in case it wasn't restored earlier (e.g., capture failed)
                    // This is now mostly a safeguard, as restoration happens before showing the annotation window.
                    foreach (var win in hiddenWindows)
                    {
                        // Only windows this call hid are made visible again. Windows that were
                        // hidden beforehand stay hidden.
                        if (win.Visibility is not Visibility.Visible)
                            win.Visibility = Visibility.Visible;
                    }
                }
            }
        });
    }
}
