using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Web.WebView2.Core;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Services.InjectionServices;
using Valnonia.Messaging.UI;

namespace Valnonia.Messaging.Services;

/// <summary>
/// Opens the app's windows: the main window, pop-out windows, the pod URL dialog and About.
/// Services that depend on MainWindow are resolved when a window is opened, not injected.
/// </summary>
public class WindowFactory : IWindowFactory
{
    private static readonly ILogger Logger = Log.ForContext<WindowFactory>();
    private readonly IAppSettingsService appSettingsService;
    private readonly IAppHost appHost;
    private readonly IRegistryConfigurationService registryConfigService;
    private readonly IPackageService packageService;
    private readonly IPackagedSettingsService? packagedSettingsService;

    public WindowFactory(
        IAppSettingsService appSettingsService,
        IAppHost appHost,
        IRegistryConfigurationService registryConfigService,
        IPackageService packageService,
        IPackagedSettingsService? packagedSettingsService = null)
    {
        this.appSettingsService = appSettingsService;
        this.appHost = appHost;
        this.registryConfigService = registryConfigService;
        this.packageService = packageService;
        this.packagedSettingsService = packagedSettingsService;
    }

    public IWindow CreateMainWindow() => ServiceConfigurator.ServiceProvider.GetRequiredService<MainWindow>();

    public IWindow CreatePopoutWindow(string name, string url)
    {
        Logger.Information("Opening pop-out window {WindowName} for {Url}", name, url);
        var provider = ServiceConfigurator.ServiceProvider;
        var window = new PopoutWindow(
            name,
            url,
            provider.GetRequiredService<CoreWebView2Environment>(),
            provider.GetRequiredService<IManaSSFBridge>(),
            this.appSettingsService,
            provider.GetRequiredService<ITroubleshootingService>(),
            provider.GetRequiredService<IPermissionRequestHandler>());
        window.Show();
        return window;
    }

    public (bool? podUpdated, string podUrl) ShowConfigurationWindow(string defaultPodUrl)
    {
        var window = new ConfigurationWindow(defaultPodUrl);
        var result = window.ShowDialog();
        return (result, window.PodUrl);
    }

    /// <summary>
    /// Asks for a pod URL while the app is running; Continue saves it and loads it in the main
    /// window, Quit ends the app as on first run.
    /// </summary>
    public void ShowConfigurationWindow()
    {
        var (podUpdated, podUrl) = ShowConfigurationWindow(this.appSettingsService.PodUrl);
        if (podUpdated != true)
        {
            Logger.Information("User quit the configuration window. Application will exit.");
            this.appHost.ShutdownApp();
            return;
        }

        // SetPodUrl also stores the URL (packaged settings or HKCU).
        this.appSettingsService.SetPodUrl(podUrl);
        Logger.Information("User provided PodUrl: {PodUrl}.", podUrl);
        ServiceConfigurator.ServiceProvider.GetRequiredService<IMenuActionDependencies>().NavigateToPodUrl();
    }

    public void ShowAboutWindow()
    {
        var window = new AboutWindow(
            this.appSettingsService.PodUrl,
            this.appHost,
            this.appSettingsService,
            this.registryConfigService,
            this.packageService,
            this.packagedSettingsService);
        // A hidden main window cannot own a dialog, so About is then shown unowned.
        if (Application.Current.MainWindow is { IsVisible: true } owner)
        {
            window.Owner = owner;
        }
        window.ShowDialog();
    }
}
