/*
 * Hosts the web client in a WPF window and connects its web view to the app's services. The
 * constructor restores saved bounds, builds the hamburger menu, applies the theme and subscribes
 * to theme and badge changes. OnLoaded then creates the shortcuts and starts the web view. Only if
 * that succeeds does it attach the host objects, message dispatching, certificate, permission,
 * navigation and network-error handlers, and then navigate to the pod. Bounds, the maximized flag
 * and the mini view flag are stored as separate integer values, either in packaged storage or
 * under HKCU.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using Serilog;
using Valnonia.Messaging.Core.Api;
using Valnonia.Messaging.Core.Helpers;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Core.Resources;
using Valnonia.Messaging.Interfaces;
using Valnonia.Messaging.Services;
using Valnonia.Messaging.Services.InjectionServices;
using Valnonia.Messaging.Utils;
using CoreRect = Valnonia.Messaging.Core.Application.DTOs.Common.Rect;

namespace Valnonia.Messaging;

/// <summary>
/// The main shell hosting the Valnonia web client. Services that depend on this window are
/// resolved from the service provider once it has loaded, never in the constructor.
/// </summary>
public partial class MainWindow : Window, IMenuActionWindow, IWebViewFocusable, IHamburgerMenuWindow, INetworkErrorView, IWindowStatePersistence
{
    private static readonly ILogger Logger = Log.ForContext<MainWindow>();
    /// <summary>
    /// Registry key used for the window values when WriteSetting and ReadSetting do not use
    /// packaged storage.
    /// </summary>
    private const string SettingsKey = @"HKEY_CURRENT_USER\SOFTWARE\Valnonia\Valnonia Messaging";
    /// <summary>
    /// SaveBounds appends Left, Top, Width and Height to a prefix, giving value names such as
    /// MainWindowLeft or MiniViewHeight.
    /// </summary>
    private const string MainBoundsPrefix = "MainWindow";
    private const string MiniViewBoundsPrefix = "MiniView";
    /// <summary>
    /// Stored as 1 or 0, separately from the bounds.
    /// </summary>
    private const string MaximizedValue = "MainWindowMaximized";
    /// <summary>
    /// Stored as 1 or 0; the constructor reads it into WasRestoredInMiniView.
    /// </summary>
    private const string MiniViewFlagValue = "IsMiniView";

    private readonly IAppSettingsService appSettings;
    private readonly IRegistryConfigurationService registryConfig;
    private readonly CoreWebView2Environment environment;
    private readonly IPackageService packageService;
    private readonly IThemeService themeService;
    private readonly IAnalyticsService analyticsService;
    private readonly IPackagedSettingsService? packagedSettings;
    private readonly IScreenService screenService;
    /// <summary>
    /// Each action runs every time the hamburger menu opens, refreshing check marks and the daily
    /// client item's visibility from the current settings.
    /// </summary>
    private readonly List<Action> menuRefreshers = new();
    /// <summary>
    /// StateChanged updates this only for non-minimised states. A window minimised from maximised
    /// is therefore still saved as maximised.
    /// </summary>
    private System.Windows.WindowState lastWindowState = System.Windows.WindowState.Normal;
    /// <summary>
    /// Changed only through SaveMiniViewFlag; OnClosing uses it to pick which set of bounds to
    /// save.
    /// </summary>
    private bool isMiniView;
    /// <summary>
    /// Null until AttachWebView runs, so RetryButton_Click does nothing before the web view is
    /// ready.
    /// </summary>
    private INetworkErrorService? networkErrorService;

    public MainWindow(
        IAppSettingsService appSettings,
        IRegistryConfigurationService registryConfig,
        CoreWebView2Environment environment,
        IPackageService packageService,
        IBadgeService badgeService,
        IThemeService themeService,
        IAnalyticsService analyticsService,
        IPackagedSettingsService? packagedSettings,
        IScreenService screenService)
    {
        // Must come first, because the steps below use webView, HamburgerMenu and the window's
        // size properties.
        InitializeComponent();
        ShortcutService.RegisterEarlyWindowCommands(this);

        this.appSettings = appSettings;
        this.registryConfig = registryConfig;
        this.environment = environment;
        this.packageService = packageService;
        this.themeService = themeService;
        this.analyticsService = analyticsService;
        this.packagedSettings = packagedSettings;
        this.screenService = screenService;

        // A missing value reads as null, which compares unequal to 1 and so counts as false.
        this.WasRestoredInMiniView = this.ReadSetting(MiniViewFlagValue) == 1;
        // The result is ignored; without usable saved bounds the window keeps its current bounds.
        this.RestoreWindowState();
        this.BuildHamburgerMenu();
        this.ApplyTheme();

        // Both handlers go through Dispatcher.Invoke, so they run on the window's thread whichever
        // thread raises the event.
        themeService.ThemeChanged += (s, e) => this.Dispatcher.Invoke(this.ApplyTheme);
        // A count of 3 gives a title of the app name followed by " (3)"; zero or less restores the
        // plain name.
        badgeService.BadgeChanged += count => this.Dispatcher.Invoke(() =>
            this.Title = count > 0 ? $"{Strings.App_Name} ({count})" : Strings.App_Name);
        // Skipping Minimized leaves lastWindowState at the state to come back to, Normal or
        // Maximized.
        this.StateChanged += (s, e) =>
        {
            if (this.WindowState != System.Windows.WindowState.Minimized)
            {
                this.lastWindowState = this.WindowState;
            }
        };
        this.Loaded += this.OnLoaded;
    }

    /// <summary>
    /// Resolved on every use, so MenuActions and the rest are looked up only when a handler or
    /// OnLoaded runs.
    /// </summary>
    private static IServiceProvider Provider => ServiceConfigurator.ServiceProvider;

    private static IMenuActionDependencies MenuActions => Provider.GetRequiredService<IMenuActionDependencies>();

    public Core.Enums.WindowState LastWindowState => (Core.Enums.WindowState)this.lastWindowState;

    public bool WasRestoredInMiniView { get; }

    /// <summary>
    /// async void is needed for an event handler; a web view that cannot start is reported to the
    /// user and the page is then not loaded.
    /// </summary>
    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Shortcuts are set up before the web view starts, so they exist even when initialisation
        // fails below.
        new ShortcutService(
            this,
            new WebViewAdapter(this.webView),
            Provider.GetRequiredService<IFullscreenManager>(),
            Provider.GetRequiredService<ITroubleshootingService>(),
            Provider.GetRequiredService<IMiniViewService>(),
            MenuActions,
            this.appSettings,
            isMainWindow: true).InitializeShortcuts();
        // Applies the saved always-on-top setting to the window now that it is loaded.
        MenuActions.ApplyAlwaysOnTop();

        var webView2Service = Provider.GetRequiredService<IWebView2Service>();
        // The service needs the control before InitializeAsync.
        webView2Service.SetWebView(this.webView);
        try
        {
            await webView2Service.InitializeAsync();
            // AttachWebView runs only once CoreWebView2 exists; when initialisation throws, no
            // handler is attached.
            this.AttachWebView(this.webView.CoreWebView2);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed to initialize the main window's web view.");
            // The HRESULT is shown as eight upper-case hex digits; an HResult of -1, for example,
            // prints as 0xFFFFFFFF.
            Provider.GetRequiredService<IMessageBoxService>().Show(
                string.Format(Strings.MainWindow_WebView2InitError_Message_Format, $"0x{ex.HResult:X8}"),
                Strings.MainWindow_WebView2InitError_Title,
                Core.Interfaces.MessageBoxButton.Ok,
                MessageBoxIcon.Error);
            // Returning here skips NavigateToPodUrl, so this window never loads the page.
            return;
        }

        MenuActions.NavigateToPodUrl();
    }

    private void AttachWebView(CoreWebView2 core)
    {
        // Logs the runtime version reported by the shared environment passed into the constructor.
        Logger.Information("Main window web view ready on WebView2 runtime {Version}.", this.environment.BrowserVersionString);

        var webMessageService = Provider.GetRequiredService<IWebMessageService>();
        var bridge = Provider.GetRequiredService<IManaSSFBridge>();
        // Page script reaches the bridge under the name ManaSSFBridge.
        core.AddHostObjectToScript("ManaSSFBridge", bridge);
        // A link cached before the page was ready (or before a reload) reaches the page once the
        // client announces itself.
        var protocolHandlerService = Provider.GetRequiredService<IProtocolHandlerService>();
        ((Valnonia.Messaging.Api.ManaSSFBridge)bridge).ClientReadyChanged += (s, ready) =>
        {
            // Runs on every change to ready, such as after a reload; a change to not-ready is
            // ignored.
            if (ready)
            {
                protocolHandlerService.NotifyBridgeAvailable(bridge);
            }
        };
        // Page script reaches the notification host under the name NotificationHost, built over
        // the toast manager and the same web message service.
        core.AddHostObjectToScript("NotificationHost", new Valnonia.Messaging.Api.NotificationHost(
            Provider.GetRequiredService<IToastNotificationsManagerService>(), webMessageService));

        var dispatcher = Provider.GetRequiredService<WebMessageDispatcher>();
        core.WebMessageReceived += async (s, e) =>
        {
            // The arguments are only valid during the event, so the text is read before awaiting.
            string message;
            // TryGetWebMessageAsString throws ArgumentException when the page posted something
            // other than a string; the raw JSON is passed on instead.
            try
            {
                message = e.TryGetWebMessageAsString();
            }
            catch (ArgumentException)
            {
                message = e.WebMessageAsJson;
            }
            // Both string and JSON messages go to the same dispatcher along with the web message
            // service.
            await dispatcher.DispatchAsync(message, webMessageService);
        };

        // Set from the setting's value at the time the web view attaches.
        core.Settings.AreDevToolsEnabled = this.appSettings.IsDevToolsEnabled;
        // The dev tools flag is read from settings on each request, and NavigateToPodUrl is handed
        // to the helper as a callback.
        core.ContextMenuRequested += (s, e) =>
            ContextMenuHelper.HandleContextMenuRequested(this.webView, e, this.appSettings.IsDevToolsEnabled, MenuActions.NavigateToPodUrl);
        // The certificate whitelist is taken once, when the web view attaches.
        var certificateValidation = new CertificateValidationService(this.appSettings.CertificateWhitelist);
        core.ServerCertificateErrorDetected += (s, e) => certificateValidation.OnServerCertificateErrorDetected(s!, e);
        core.PermissionRequested += Provider.GetRequiredService<IPermissionRequestHandler>().HandlePermissionRequested;

        var navigationService = Provider.GetRequiredService<INavigationService>();
        this.networkErrorService = Provider.GetRequiredService<INetworkErrorService>();
        // Initialize must run before the navigation handlers below call into the service.
        this.networkErrorService.Initialize(this, new WebViewAdapter(this.webView));
        core.NavigationStarting += (s, e) =>
        {
            navigationService.HandleWebViewEvent(s, e);
            // A navigation that the navigation service cancelled is not recorded, so only
            // navigations that proceed are kept as the target.
            if (!e.Cancel)
            {
                this.networkErrorService.RecordNavigationTarget(e.Uri);
            }
        };
        // The same handler takes navigation-starting, new-window and content-loading events and
        // tells them apart by their argument type.
        core.NewWindowRequested += navigationService.HandleWebViewEvent;
        core.ContentLoading += navigationService.HandleWebViewEvent;
        core.NavigationCompleted += (s, e) =>
        {
            // A success hides any error overlay and sets IsInitialLoadComplete, on every
            // successful navigation.
            if (e.IsSuccess)
            {
                this.networkErrorService.HandleNavigationSucceeded();
                bridge.IsInitialLoadComplete = true;
            }
            // A cancelled navigation (blocked, or replaced by a newer one), a download (aborted,
            // the page stays) and an HTTP error page (the pod answered) are not network errors.
            else if (e.WebErrorStatus != CoreWebView2WebErrorStatus.OperationCanceled
                && e.WebErrorStatus != CoreWebView2WebErrorStatus.ConnectionAborted
                && e.HttpStatusCode <= 0)
            {
                // The status name becomes the text of the overlay. For example, a failed DNS
                // lookup reports HostNameNotResolved with HttpStatusCode 0, so it passes all three
                // tests.
                this.networkErrorService.ShowNetworkError(e.WebErrorStatus.ToString());
            }
        };
        core.ProcessFailed += (s, e) =>
        {
            Logger.Error("WebView2 process failed: {Kind} ({Reason}).", e.ProcessFailedKind, e.Reason);
            this.analyticsService.TrackCrashEvent("renderer", "main", "crashed");
            // Only a render process exit reloads the pod; other failure kinds are logged and
            // tracked only.
            if (e.ProcessFailedKind == CoreWebView2ProcessFailedKind.RenderProcessExited)
            {
                MenuActions.NavigateToPodUrl();
            }
        };
    }

    private void ApplyTheme()
    {
        var isLight = this.themeService.IsLightTheme();
        // The dark theme uses the grey 0x1F1F1F on both the window and the web view.
        this.Background = isLight ? Brushes.White : new SolidColorBrush(Color.FromRgb(0x1F, 0x1F, 0x1F));
        // Keeps the web view from flashing white before the page paints in a dark theme.
        this.webView.DefaultBackgroundColor = isLight ? System.Drawing.Color.White : System.Drawing.Color.FromArgb(0x1F, 0x1F, 0x1F);
    }

    /// <summary>
    /// Closing only hides the window when MinimizeOnClose is set; otherwise it ends the app, which
    /// runs until shut down explicitly.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e)
    {
        // Mini view and normal bounds are kept under separate prefixes, so saving one mode's size
        // never overwrites the other's.
        if (this.isMiniView)
        {
            this.SaveWindowStateInMiniView();
        }
        else
        {
            this.SaveWindowState();
        }

        // Bounds are saved before this check, so they are stored even when the close is cancelled.
        if (this.appSettings.MinimizeOnClose)
        {
            // Cancelling keeps the window alive, and OnClosed with its shutdown never runs.
            e.Cancel = true;
            this.WindowState = System.Windows.WindowState.Minimized;
        }
        base.OnClosing(e);
    }

    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        // A real close of the main window always ends the app through IAppHost.ShutdownApp.
        Provider.GetRequiredService<IAppHost>().ShutdownApp();
    }

    #region Hamburger menu

    private void BuildHamburgerMenu()
    {
        this.HamburgerMenu.Items.Add(Submenu(Strings.MainWindow_Menu_Edit,
            Item(Strings.MainWindow_Menu_Edit_Undo, () => MenuActions.ExecuteEditCommand("undo")),
            Item(Strings.MainWindow_Menu_Edit_Redo, () => MenuActions.ExecuteEditCommand("redo")),
            new Separator(),
            Item(Strings.MainWindow_Menu_Edit_Cut, () => MenuActions.ExecuteEditCommand("cut")),
            Item(Strings.MainWindow_Menu_Edit_Copy, () => MenuActions.ExecuteEditCommand("copy")),
            Item(Strings.MainWindow_Menu_Edit_Paste, () => MenuActions.ExecuteEditCommand("paste")),
            Item(Strings.MainWindow_Menu_Edit_PasteAsPlainText, () => MenuActions.PasteAsPlainText()),
            Item(Strings.MainWindow_Menu_Edit_Delete, () => MenuActions.ExecuteEditCommand("delete")),
            Item(Strings.MainWindow_Menu_Edit_SelectAll, () => MenuActions.ExecuteEditCommand("selectall"))));

        this.HamburgerMenu.Items.Add(Submenu(Strings.MainWindow_Menu_View,
            Item(Strings.MainWindow_Menu_View_Reload, () => MenuActions.ExecuteViewCommand("reload")),
            new Separator(),
            Item(Strings.MainWindow_Menu_View_ActualSize, () => MenuActions.ExecuteViewCommand("resetzoom")),
            Item(Strings.MainWindow_Menu_View_ZoomIn, () => MenuActions.ExecuteViewCommand("zoomin")),
            Item(Strings.MainWindow_Menu_View_ZoomOut, () => MenuActions.ExecuteViewCommand("zoomout")),
            new Separator(),
            Item(Strings.MainWindow_Menu_View_ToggleFullScreen, () => MenuActions.ToggleFullscreen()),
            Item(Strings.MainWindow_Menu_View_Downloads, () => MenuActions.OpenDownloadsDialog())));

        this.HamburgerMenu.Items.Add(Submenu(Strings.MainWindow_Menu_Window,
            Item(Strings.MainWindow_Menu_Window_Minimize, () => this.WindowState = System.Windows.WindowState.Minimized),
            Item(Strings.MainWindow_Menu_Window_Maximize, () => this.WindowState = System.Windows.WindowState.Maximized),
            new Separator(),
            this.Toggle(Strings.MainWindow_Menu_Window_AutoLaunchOnStartup, () => MenuActions.ToggleAutoLaunchOnStartup(), () => this.appSettings.LaunchOnStartup),
            this.Toggle(Strings.MainWindow_Menu_Window_FlashNotificationInTaskbar, () => MenuActions.ToggleFlashNotificationInTaskbar(), () => this.appSettings.FlashNotificationInTaskbar),
            this.Toggle(Strings.MainWindow_Menu_Window_MinimizeOnClose, () => MenuActions.ToggleMinimizeOnClose(), () => this.appSettings.MinimizeOnClose),
            this.Toggle(Strings.MainWindow_Menu_Window_AlwaysOnTop, () => MenuActions.ToggleAlwaysOnTop(), () => this.appSettings.AlwaysOnTop),
            new Separator(),
            Item(Strings.MainWindow_Menu_Window_Quit, () => Provider.GetRequiredService<IAppHost>().ShutdownApp())));

        var help = Submenu(Strings.MainWindow_Menu_Help,
            Submenu(Strings.MainWindow_Menu_Help_Troubleshooting,
                Item(Strings.MainWindow_Menu_Help_DownloadLogs, () => _ = MenuActions.DownloadLogsAsync()),
                Item(Strings.MainWindow_Menu_Help_OpenCrashDumps, () => MenuActions.OpenCrashDumpsFolder())),
            this.Toggle(Strings.MainWindow_Menu_Help_HardwareAcceleration, () => MenuActions.ToggleHardwareAcceleration(), () => this.appSettings.IsHardwareAccelerationEnabled));
        // Checked once when the menu is built; the DevTools item does not appear or disappear
        // later without a rebuild.
        if (this.appSettings.IsDevToolsEnabled)
        {
            help.Items.Add(Item(Strings.MainWindow_Menu_Help_ToggleDevTools, () => MenuActions.ToggleDevTools()));
        }

        // The daily client exists only on the corporate pod.
        var daily = this.Toggle(Strings.MainWindow_Menu_Help_Client2Daily, () => MenuActions.ToggleClient2Daily(), () => this.appSettings.UseClient2Daily);
        // Visibility is worked out again on every opening, so a pod URL change shows or hides the
        // item without rebuilding the menu.
        this.menuRefreshers.Add(() => daily.Visibility = PodUrlHelper.IsCorporatePod(this.appSettings.PodUrl) ? Visibility.Visible : Visibility.Collapsed);
        help.Items.Add(daily);
        help.Items.Add(new Separator());
        help.Items.Add(Item(Strings.MainWindow_Menu_Help_About, () => Provider.GetRequiredService<IWindowFactory>().ShowAboutWindow()));
        this.HamburgerMenu.Items.Add(help);
    }

    /// <summary>
    /// The resource texts mark access keys with '&amp;', which WPF writes as '_'.
    /// </summary>
    private static MenuItem Item(string header, Action onClick)
    {
        // Every '&' is replaced; for example, "&Edit" becomes "_Edit", which underlines E as the
        // access key.
        var item = new MenuItem { Header = header.Replace('&', '_') };
        item.Click += (s, e) => onClick();
        return item;
    }

    /// <summary>
    /// Takes Control rather than MenuItem so that separators can sit among the items.
    /// </summary>
    private static MenuItem Submenu(string header, params Control[] items)
    {
        var menu = new MenuItem { Header = header.Replace('&', '_') };
        foreach (var item in items)
        {
            menu.Items.Add(item);
        }
        return menu;
    }

    /// <summary>
    /// The check state is read by the refresher on each menu opening, not here, so it always
    /// reflects the setting at that moment.
    /// </summary>
    private MenuItem Toggle(string header, Action onClick, Func<bool> isChecked)
    {
        var item = Item(header, onClick);
        this.menuRefreshers.Add(() => item.IsChecked = isChecked());
        return item;
    }

    /// <summary>
    /// Runs every refresher, so check marks match settings changed elsewhere, for example by a
    /// shortcut.
    /// </summary>
    private void HamburgerMenu_Opened(object sender, RoutedEventArgs e)
    {
        foreach (var refresh in this.menuRefreshers)
        {
            refresh();
        }
    }

    private void HamburgerButton_Click(object sender, RoutedEventArgs e) => this.ToggleHamburgerMenu();

    public void ToggleHamburgerMenu()
    {
        // Placement is set on every call, anchoring the menu below the button.
        this.HamburgerMenu.PlacementTarget = this.HamburgerButton;
        this.HamburgerMenu.Placement = PlacementMode.Bottom;
        // Flips the state, so a second call closes an open menu.
        this.HamburgerMenu.IsOpen = !this.HamburgerMenu.IsOpen;
    }

    #endregion

    #region Network error overlay

    /// <summary>
    /// A null code shows empty text. Hidden rather than Collapsed keeps the web view's layout space
    /// while the overlay is up.
    /// </summary>
    public void ShowError(string? errorCode)
    {
        this.NetworkErrorText.Text = errorCode ?? string.Empty;
        this.webView.Visibility = Visibility.Hidden;
        this.NetworkErrorOverlay.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Explicit, so it hides the overlay and not the window.
    /// </summary>
    void INetworkErrorView.Hide()
    {
        // Collapsed removes the overlay from layout, and the web view is shown again.
        this.NetworkErrorOverlay.Visibility = Visibility.Collapsed;
        this.webView.Visibility = Visibility.Visible;
    }

    private void RetryButton_Click(object sender, RoutedEventArgs e) => this.networkErrorService?.Retry();

    #endregion

    #region Window state persistence

    /// <summary>
    /// Saves the normal-size bounds, even while maximized or minimized, and whether the window was
    /// maximized.
    /// </summary>
    public void SaveWindowState()
    {
        // While maximised or minimised, RestoreBounds gives the normal-size rectangle, so the
        // saved size is the one to return to.
        var bounds = this.WindowState == System.Windows.WindowState.Normal ? new System.Windows.Rect(this.Left, this.Top, this.Width, this.Height) : this.RestoreBounds;
        this.SaveBounds(MainBoundsPrefix, bounds);
        // Uses lastWindowState, not WindowState, so a window closed while minimised from maximised
        // still stores 1.
        this.WriteSetting(MaximizedValue, this.lastWindowState == System.Windows.WindowState.Maximized ? 1 : 0);
    }

    public bool RestoreWindowState()
    {
        // When the bounds are missing or off screen, the maximized flag is not read either, and
        // the window keeps its current state.
        if (!this.ApplySavedBounds(MainBoundsPrefix))
        {
            return false;
        }
        // Values other than 1, including a missing value, leave the window in the normal state.
        if (this.ReadSetting(MaximizedValue) == 1)
        {
            // Set here too, since StateChanged is not raised before the window is shown.
            this.WindowState = System.Windows.WindowState.Maximized;
            this.lastWindowState = System.Windows.WindowState.Maximized;
        }
        return true;
    }

    /// <summary>
    /// Mini view saves Left, Top, Width and Height directly, whatever the WindowState.
    /// </summary>
    public void SaveWindowStateInMiniView() => this.SaveBounds(MiniViewBoundsPrefix, new System.Windows.Rect(this.Left, this.Top, this.Width, this.Height));

    public bool RestoreWindowStateInMiniView() => this.ApplySavedBounds(MiniViewBoundsPrefix);

    public void SaveMiniViewFlag(bool isMiniView)
    {
        this.isMiniView = isMiniView;
        // The field and the stored flag are updated together, so OnClosing and the next start
        // agree on the mode.
        this.WriteSetting(MiniViewFlagValue, isMiniView ? 1 : 0);
    }

    private void SaveBounds(string prefix, System.Windows.Rect bounds)
    {
        // An empty Rect, which RestoreBounds can return, writes nothing and leaves the earlier
        // values in place.
        if (bounds.IsEmpty)
        {
            return;
        }
        // Rounded to whole units; 100.6 becomes 101, and Math.Round's default to-even rule turns
        // 100.5 into 100.
        this.WriteSetting(prefix + "Left", (int)Math.Round(bounds.Left));
        this.WriteSetting(prefix + "Top", (int)Math.Round(bounds.Top));
        this.WriteSetting(prefix + "Width", (int)Math.Round(bounds.Width));
        this.WriteSetting(prefix + "Height", (int)Math.Round(bounds.Height));
    }

    /// <summary>
    /// Saved bounds are applied only when they still overlap a connected display, so the window
    /// never opens off screen after a monitor is removed.
    /// </summary>
    private bool ApplySavedBounds(string prefix)
    {
        // If any one of the four values is missing or not an int, or the width or height is zero
        // or negative, the whole set is rejected.
        if (this.ReadSetting(prefix + "Left") is not int left || this.ReadSetting(prefix + "Top") is not int top
            || this.ReadSetting(prefix + "Width") is not int width || this.ReadSetting(prefix + "Height") is not int height
            || width <= 0 || height <= 0)
        {
            return false;
        }
        // Bounds that overlap no connected display are refused, leaving the current bounds
        // unchanged.
        if (!this.screenService.IsValidBounds(new CoreRect(left, top, width, height)))
        {
            Logger.Information("Saved {Prefix} bounds are off every display; keeping the current bounds.", prefix);
            return false;
        }

        // Set to Normal first so that the bounds apply to the normal-size window;
        // RestoreWindowState may maximise it afterwards.
        this.WindowState = System.Windows.WindowState.Normal;
        this.Left = left;
        this.Top = top;
        this.Width = width;
        this.Height = height;
        return true;
    }

    /// <summary>
    /// Packaged installs keep the values in packaged storage, others in HKCU, as the other
    /// settings are.
    /// </summary>
    private void WriteSetting(string name, int value)
    {
        // Both conditions must hold; a packaged app without packaged settings falls back to the
        // registry.
        if (this.packageService.IsPackaged && this.packagedSettings != null)
        {
            this.packagedSettings.SetInt(name, value);
        }
        else
        {
            this.registryConfig.SetValue(SettingsKey, name, value, RegistryValueKind.DWord);
        }
    }

    private int? ReadSetting(string name)
    {
        // Reads from the same store WriteSetting chose, under the same conditions.
        var value = this.packageService.IsPackaged && this.packagedSettings != null
            ? this.packagedSettings.GetObject(name)
            : this.registryConfig.GetValue(SettingsKey, name, null!);
        // Only an int value is accepted; a registry DWORD comes back as int, and anything else
        // becomes null.
        return value as int?;
    }

    #endregion

    public void FocusWebView() => this.webView.Focus();

    #region IWindow Implementation

    /// <summary>
    /// Both enums convert by plain value casts in each direction.
    /// </summary>
    Core.Enums.WindowState IWindow.WindowState { get => (Core.Enums.WindowState)this.WindowState; set => this.WindowState = (System.Windows.WindowState)value; }
    Core.Enums.Visibility IWindow.Visibility { get => (Core.Enums.Visibility)this.Visibility; set => this.Visibility = (System.Windows.Visibility)value; }

    #endregion
}
