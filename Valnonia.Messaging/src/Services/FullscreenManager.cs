using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Core.Resources;

namespace Valnonia.Messaging.Services;

/// <summary>
/// Full screen for the main window (F11, Esc, menu): a borderless maximized window covering the
/// taskbar, with a short hint on how to leave it.
/// </summary>
public class FullscreenManager : IFullscreenManager
{
    private static readonly ILogger Logger = Log.ForContext<FullscreenManager>();
    private static readonly TimeSpan HintDuration = TimeSpan.FromSeconds(3);
    private readonly Window window;
    private readonly IWebViewFocusable webViewHost;
    private WindowStyle previousStyle;
    private ResizeMode previousResizeMode;
    private WindowState previousState;

    public FullscreenManager(Window window, IWebViewFocusable webViewHost)
    {
        this.window = window;
        this.webViewHost = webViewHost;
    }

    public bool IsFullscreen { get; private set; }

    public void ToggleFullscreen()
    {
        if (this.IsFullscreen)
        {
            this.ExitFullscreen();
            return;
        }

        this.previousStyle = this.window.WindowStyle;
        this.previousResizeMode = this.window.ResizeMode;
        this.previousState = this.window.WindowState;

        // A window that is already maximized keeps the taskbar visible unless it is maximized
        // again after its border is removed.
        this.window.WindowState = WindowState.Normal;
        this.window.WindowStyle = WindowStyle.None;
        this.window.ResizeMode = ResizeMode.NoResize;
        this.window.WindowState = WindowState.Maximized;
        this.IsFullscreen = true;
        Logger.Information("Entered fullscreen.");

        this.ShowExitHint();
        this.webViewHost.FocusWebView();
    }

    public void ExitFullscreen()
    {
        if (!this.IsFullscreen)
        {
            return;
        }

        this.window.WindowStyle = this.previousStyle;
        this.window.ResizeMode = this.previousResizeMode;
        this.window.WindowState = this.previousState;
        this.IsFullscreen = false;
        Logger.Information("Exited fullscreen.");
        this.webViewHost.FocusWebView();
    }

    /// <summary>
    /// A popup has its own native window, so it shows above the web view.
    /// </summary>
    private void ShowExitHint()
    {
        var hint = new Popup
        {
            PlacementTarget = this.window,
            Placement = PlacementMode.Center,
            AllowsTransparency = true,
            Child = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(0xCC, 0x20, 0x20, 0x20)),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(16, 8, 16, 8),
                Child = new TextBlock { Text = Strings.MainWindow_FullscreenExit_Message, Foreground = Brushes.White }
            },
            IsOpen = true
        };

        var timer = new DispatcherTimer { Interval = HintDuration };
        timer.Tick += (s, e) =>
        {
            timer.Stop();
            hint.IsOpen = false;
        };
        timer.Start();
    }
}
