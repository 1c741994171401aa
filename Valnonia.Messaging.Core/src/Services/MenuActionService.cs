/*
 * Turns menu and shortcut commands into actions on the hosted web view, the main window and
 * app-wide services. Settings toggles flip a value on the settings service and, where the change
 * must show at once, apply it: always-on-top is pushed to windows, and the Client 2 daily switch
 * re-navigates. NavigateToPodUrl is the shared path for reloads and decides between the
 * configuration window and a navigation. The four optional constructor services may be null, and
 * each use of them either falls back or does nothing.
 */
using Serilog;
using System.Threading.Tasks;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Core.Helpers;

namespace Valnonia.Messaging.Core.Services;

public class MenuActionService : IMenuActionDependencies
{
    private static readonly ILogger Logger = Log.ForContext<MenuActionService>();

    private readonly IMenuActionWindow window;
    private readonly IMenuActionWebView webView;
    private readonly IAppSettingsService appSettingsService;
    private readonly IMessageBoxService messageBoxService;
    private readonly IAutoLaunchService autoLaunchService;
    private readonly ITroubleshootingService troubleshootingService;
    private readonly IMiniViewService miniViewService;
    private readonly IFullscreenManager fullscreenManager;
    private readonly IWindowFactory windowFactory;
    private readonly IBringToFrontService bringToFrontService;
    private readonly IApplicationWindowProvider windowProvider;
    private readonly IAppHost appHost;

    public MenuActionService(
        IMenuActionWindow window,
        IMenuActionWebView webView,
        IAppSettingsService appSettingsService,
        IMessageBoxService messageBoxService,
        IAutoLaunchService autoLaunchService,
        ITroubleshootingService troubleshootingService,
        IMiniViewService miniViewService,
        IWindowFactory windowFactory,
        IFullscreenManager? fullscreenManager = null,
        IBringToFrontService? bringToFrontService = null,
        IApplicationWindowProvider? windowProvider = null,
        IAppHost? appHost = null)
    {
        this.window = window;
        this.webView = webView;
        this.appSettingsService = appSettingsService;
        this.messageBoxService = messageBoxService;
        this.autoLaunchService = autoLaunchService;
        this.troubleshootingService = troubleshootingService;
        this.miniViewService = miniViewService;
        this.windowFactory = windowFactory;
        this.fullscreenManager = fullscreenManager;
        this.bringToFrontService = bringToFrontService;
        this.windowProvider = windowProvider;
        this.appHost = appHost;
    }

    /// <summary>
    /// Matching is case-insensitive, so "SelectAll" and "selectall" take the same branch. An
    /// unrecognized command is only logged, and a null command throws on ToLowerInvariant.
    /// </summary>
    public void ExecuteEditCommand(string command)
    {
        Logger.Information("Executing edit command: {Command}", command);
        switch (command.ToLowerInvariant())
        {
            case "undo": webView.Undo(); break;
            case "redo": webView.Redo(); break;
            case "cut": webView.Cut(); break;
            case "copy": webView.Copy(); break;
            case "paste": webView.Paste(); break;
            case "selectall": webView.SelectAll(); break;
            // Delete runs the page's execCommand through script, and the returned task is not
            // awaited.
            case "delete": webView.ExecuteScriptAsync("document.execCommand('delete')"); break;
        }
    }

    public void ExecuteViewCommand(string command)
    {
        Logger.Information("Executing view command: {Command}", command);
        switch (command.ToLowerInvariant())
        {
            // Reload goes through NavigateToPodUrl rather than reloading the current page, so it
            // honours the Client 2 daily setting and opens the configuration window when no usable
            // URL is set.
            case "reload": NavigateToPodUrl(); break;
            case "zoomin": webView.ZoomIn(); break;
            case "zoomout": webView.ZoomOut(); break;
            case "resetzoom": webView.ResetZoom(); break;
            case "activate": 
                // A supplied bring-to-front service handles activation with target "main" and
                // source "menu-action"; otherwise the main window is activated directly.
                if (bringToFrontService != null)
                    bringToFrontService.BringToFront("main", "menu-action");
                else
                    window.Activate();
                break;
        }
    }

    public void ToggleDevTools()
    {
        if (appSettingsService.IsDevToolsEnabled)
        {
            webView.OpenDevToolsWindow();
        }
    }

    /// <summary>
    /// Reads the current state from the auto-launch service and writes its negation. Being async
    /// void, it returns to the caller at the first await and gives it no task to observe.
    /// </summary>
    public async void ToggleAutoLaunchOnStartup()
    {
        var enabled = await autoLaunchService.IsAutoLaunchEnabledAsync();
        await autoLaunchService.SetAutoLaunchAsync(!enabled);
    }

    public void ToggleFlashNotificationInTaskbar()
    {
        appSettingsService.FlashNotificationInTaskbar = !appSettingsService.FlashNotificationInTaskbar;
    }

    public void ToggleMinimizeOnClose()
    {
        appSettingsService.MinimizeOnClose = !appSettingsService.MinimizeOnClose;
    }

    public void ToggleAlwaysOnTop()
    {
        appSettingsService.AlwaysOnTop = !appSettingsService.AlwaysOnTop;
        ApplyAlwaysOnTop();
    }

    /// <summary>
    /// Can also be called on its own to re-apply the saved value. With a window provider, every
    /// window gets the value except null entries and IAnimatableNotification windows; without a
    /// provider, only the main window changes.
    /// </summary>
    public void ApplyAlwaysOnTop()
    {
        var topmost = appSettingsService.AlwaysOnTop;
        Logger.Information("Applying AlwaysOnTop={Topmost} to all windows.", topmost);
        if (windowProvider != null)
        {
            foreach (var w in windowProvider.GetAllWindows())
            {
                if (w == null || w is IAnimatableNotification) continue;
                w.Topmost = topmost;
            }
        }
        else
        {
            window.Topmost = topmost;
        }
    }

    /// <summary>
    /// The setting is flipped before the prompt, so answering No keeps the new value without a
    /// restart. Yes restarts only when an app host was supplied.
    /// </summary>
    public void ToggleHardwareAcceleration()
    {
        appSettingsService.IsHardwareAccelerationEnabled = !appSettingsService.IsHardwareAccelerationEnabled;
        if (messageBoxService.Show(Resources.Strings.HardwareAcceleration_RestartPrompt_Message, Resources.Strings.HardwareAcceleration_RestartPrompt_Title, MessageBoxButton.YesNo, MessageBoxIcon.Question) == MessageBoxResult.Yes)
        {
            appHost?.Restart();
        }
    }

    public void ToggleClient2Daily()
    {
        appSettingsService.UseClient2Daily = !appSettingsService.UseClient2Daily;
        NavigateToPodUrl();
    }
    
    public void OpenDownloadsDialog()
    {
        webView.OpenDefaultDownloadDialog();
    }

    public void PasteAsPlainText()
    {
        webView.PasteAsPlainText();
    }

    public async Task DownloadLogsAsync()
    {
        await troubleshootingService.DownloadLogsAsync();
    }

    public void OpenCrashDumpsFolder()
    {
        troubleshootingService.OpenCrashDumpsFolder();
    }

    public void ToggleMiniView()
    {
        if (miniViewService.IsMiniViewEnabled)
        {
            miniViewService.DeactivateMiniView();
        }
        else
        {
            miniViewService.ActivateMiniView();
        }
    }

    public void ToggleFullscreen()
    {
        fullscreenManager?.ToggleFullscreen();
    }

    public void NavigateToPodUrl()
    {
        var podUrl = appSettingsService.PodUrl;
        // An empty or whitespace URL, or one still containing the text <tenant>, is never
        // navigated to.
        if (string.IsNullOrWhiteSpace(podUrl) || podUrl.Contains("<tenant>"))
        {
            windowFactory.ShowConfigurationWindow();
            return;
        }

        bool isCorporatePod = PodUrlHelper.IsCorporatePod(podUrl);
        var navigateUrl = (appSettingsService.UseClient2Daily && isCorporatePod) ? podUrl.TrimEnd('/') + "/apps/client2/daily" : podUrl;
        webView.Navigate(navigateUrl);
    }
}
