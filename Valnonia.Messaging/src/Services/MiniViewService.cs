using Serilog;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Services;

/// <summary>
/// Shrinks the main window into a small always-on-top "mini view" and back, keeping the bounds of
/// each mode, and tells the page. Only available while the page reports the feature as enabled.
/// </summary>
public class MiniViewService : IMiniViewService
{
    private static readonly ILogger Logger = Log.ForContext<MiniViewService>();
    private const double DefaultMiniViewWidth = 400;
    private const double DefaultMiniViewHeight = 600;
    private readonly MainWindow window;
    private readonly IManaSSFBridge bridge;
    private bool previousTopmost;
    private bool startupStateApplied;

    public MiniViewService(MainWindow window, IManaSSFBridge bridge)
    {
        this.window = window;
        this.bridge = bridge;
    }

    public bool IsMiniViewEnabled { get; private set; }

    public bool IsMiniViewFeatureEnabled { get; private set; }

    public void ActivateMiniView()
    {
        if (!this.IsMiniViewFeatureEnabled || this.IsMiniViewEnabled)
        {
            return;
        }

        // The full-size bounds are kept first so deactivation can return to them.
        this.window.SaveWindowState();
        this.window.WindowState = System.Windows.WindowState.Normal;
        if (!this.window.RestoreWindowStateInMiniView())
        {
            this.window.Width = DefaultMiniViewWidth;
            this.window.Height = DefaultMiniViewHeight;
        }
        this.previousTopmost = this.window.Topmost;
        this.window.Topmost = true;

        this.SetState(true);
    }

    public void DeactivateMiniView()
    {
        if (!this.IsMiniViewEnabled)
        {
            return;
        }

        this.window.SaveWindowStateInMiniView();
        this.window.Topmost = this.previousTopmost;
        this.window.RestoreWindowState();

        this.SetState(false);
    }

    public void SetMiniViewEnabled(bool enabled)
    {
        if (enabled)
        {
            this.ActivateMiniView();
        }
        else
        {
            this.DeactivateMiniView();
        }
    }

    /// <summary>
    /// When the app last closed in mini view, the first enabling of the feature goes back into it.
    /// </summary>
    public void SetMiniViewFeatureEnabled(bool enabled)
    {
        this.IsMiniViewFeatureEnabled = enabled;
        if (!enabled)
        {
            this.DeactivateMiniView();
            return;
        }

        if (!this.startupStateApplied)
        {
            this.startupStateApplied = true;
            if (this.window.WasRestoredInMiniView)
            {
                this.ActivateMiniView();
            }
        }
    }

    private void SetState(bool isMiniView)
    {
        this.IsMiniViewEnabled = isMiniView;
        this.window.SaveMiniViewFlag(isMiniView);
        Logger.Information("Mini view {State}.", isMiniView ? "activated" : "deactivated");
        _ = this.bridge.SendMiniViewChange(isMiniView);
    }
}
