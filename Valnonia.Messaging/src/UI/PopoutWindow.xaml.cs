using System.Windows;
using Microsoft.Web.WebView2.Core;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Core.Resources;
using Valnonia.Messaging.Services;
using Valnonia.Messaging.Utils;

namespace Valnonia.Messaging.UI;

/// <summary>
/// A secondary web window ("floater") opened by the page. Its Tag is the name the page gave it,
/// and its bounds are reported to the page under that name.
/// </summary>
public partial class PopoutWindow : Window, IWebViewFocusable
{
    private static readonly ILogger Logger = Log.ForContext<PopoutWindow>();
    private readonly string name;
    private readonly string url;
    private readonly CoreWebView2Environment environment;
    private readonly IManaSSFBridge bridge;
    private readonly IAppSettingsService appSettingsService;
    private readonly IPermissionRequestHandler permissionRequestHandler;

    public PopoutWindow(
        string name,
        string url,
        CoreWebView2Environment environment,
        IManaSSFBridge bridge,
        IAppSettingsService appSettingsService,
        ITroubleshootingService troubleshootingService,
        IPermissionRequestHandler permissionRequestHandler)
    {
        InitializeComponent();
        ShortcutService.RegisterEarlyWindowCommands(this);
        this.name = name;
        this.url = url;
        this.environment = environment;
        this.bridge = bridge;
        this.appSettingsService = appSettingsService;
        this.permissionRequestHandler = permissionRequestHandler;
        Tag = name;

        new ShortcutService(this, new WebViewAdapter(webView), new FullscreenManager(this, this), troubleshootingService,
            appSettingsService: appSettingsService, isMainWindow: false).InitializeShortcuts();

        Loaded += OnLoaded;
        LocationChanged += (s, e) => SendBounds();
        SizeChanged += (s, e) => SendBounds();
        Closed += (s, e) => webView.Dispose();
    }

    public void FocusWebView() => webView.Focus();

    /// <summary>
    /// async void is needed for an event handler; a failed start is reported and closes the window.
    /// </summary>
    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        try
        {
            // The shared environment keeps the main window's profile, so the session carries over.
            await webView.EnsureCoreWebView2Async(this.environment);
            webView.CoreWebView2.Settings.AreDevToolsEnabled = this.appSettingsService.IsDevToolsEnabled;
            webView.CoreWebView2.PermissionRequested += this.permissionRequestHandler.HandlePermissionRequested;
            webView.CoreWebView2.ContextMenuRequested += (s, args) =>
                ContextMenuHelper.HandleContextMenuRequested(webView, args, this.appSettingsService.IsDevToolsEnabled, () => webView.CoreWebView2.Reload());
            webView.CoreWebView2.Navigate(this.url);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed to create pop-out window {WindowName} for {Url}", this.name, this.url);
            MessageBox.Show(Strings.PopoutWindow_CreationError_Message, Strings.PopoutWindow_CreationError_Title, System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
            Close();
        }
    }

    private void SendBounds()
    {
        // Left and Top are not final until the window has loaded.
        if (!IsLoaded)
        {
            return;
        }
        _ = this.bridge.SendBoundChanges((int)Left, (int)Top, (uint)ActualWidth, (uint)ActualHeight, this.name);
    }

    #region IWindow Implementation

    Valnonia.Messaging.Core.Enums.WindowState IWindow.WindowState { get => (Valnonia.Messaging.Core.Enums.WindowState)WindowState; set => WindowState = (System.Windows.WindowState)value; }
    Valnonia.Messaging.Core.Enums.Visibility IWindow.Visibility { get => (Valnonia.Messaging.Core.Enums.Visibility)Visibility; set => Visibility = (System.Windows.Visibility)value; }
    #endregion
}
