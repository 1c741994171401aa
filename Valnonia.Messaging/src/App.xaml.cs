using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Web.WebView2.Core;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Core.Resources;
using Valnonia.Messaging.Core.Services;
using Valnonia.Messaging.Services;
using Valnonia.Messaging.Services.InjectionServices;

namespace Valnonia.Messaging;

/// <summary>
/// Entry point and host of the app: keeps a single instance, loads settings and logging, builds
/// the services, runs the startup decisions and shows the main window.
/// </summary>
public partial class App : Application, IAppHost
{
    // Read on each use: a logger taken before LoggingService sets Log.Logger stays silent.
    private static ILogger Logger => Log.ForContext<App>();

    private SingleInstanceManager? singleInstanceManager;
    private IConfigurationProvider? configurationProvider;
    private IAppSettingsService? appSettingsService;
    private bool sessionEnded;

    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        this.singleInstanceManager = new SingleInstanceManager();
        if (!this.singleInstanceManager.IsPrimaryInstance)
        {
            // The running instance brings itself to the front and handles the arguments.
            this.singleInstanceManager.SignalPrimaryInstance(e.Args);
            this.Shutdown();
            return;
        }

        var loggingService = new LoggingService(() => this.appSettingsService);
        this.DispatcherUnhandledException += this.OnDispatcherUnhandledException;
        AppDomain.CurrentDomain.UnhandledException += this.OnDomainUnhandledException;

        try
        {
            var registryConfigurationService = new RegistryConfigurationService();
            var packageService = new PackageService();
            IPackagedSettingsService? packagedSettings = packageService.IsPackaged ? new PackagedSettingsService() : null;
            this.configurationProvider = new RegistryConfigurationProvider(registryConfigurationService);
            this.appSettingsService = new AppSettingsService(this.configurationProvider, packageService, packagedSettings);
            loggingService.ApplyConfiguredLevel();
            Logger.Information("Valnonia Messaging {Version} starting. Packaged: {IsPackaged}.", AppConstants.AppVersion, packageService.IsPackaged);

            var webViewEnvironment = await CreateWebViewEnvironmentAsync(this.appSettingsService);

            ServiceConfigurator.Configure(this, registryConfigurationService, packageService, packagedSettings, this.appSettingsService, loggingService, webViewEnvironment, this.configurationProvider);
            var services = ServiceConfigurator.ServiceProvider;
            // Applies the saved language before the first window is shown.
            services.GetRequiredService<ILocalizationManager>();

            if (!services.GetRequiredService<IStartupOrchestrator>().Execute(e.Args))
            {
                this.ShutdownApp();
                return;
            }

            var protocolHandler = services.GetRequiredService<IProtocolHandlerService>();
            protocolHandler.ProcessArgs(e.Args);
            services.GetRequiredService<IWindowFactory>().CreateMainWindow().Show();
            _ = services.GetRequiredService<IAutoLaunchService>().InitializeAsync();
            // Both subscribe to badge and presence changes when built.
            services.GetRequiredService<SystemTrayService>();
            services.GetRequiredService<TaskbarIntegrationService>();

            // Later launches hand their arguments over; the callback runs on a pool thread and
            // gets null when there were none.
            var bringToFront = services.GetRequiredService<IBringToFrontService>();
            this.singleInstanceManager.StartListening(args => this.Dispatcher.Invoke(() =>
            {
                // Disposing the manager wakes the listener once more; that wake-up is ignored.
                if (this.sessionEnded) return;
                bringToFront.BringToFront("main", "second-instance");
                protocolHandler.ProcessArgs(args ?? Array.Empty<string>());
            }));
        }
        catch (Exception ex)
        {
            Logger.Fatal(ex, "Application failed to start.");
            MessageBox.Show(
                string.Format(Strings.App_StartupError_Message, ex.Message),
                string.Format(Strings.App_StartupError_Title_Format, Strings.App_Name),
                System.Windows.MessageBoxButton.OK,
                MessageBoxImage.Error);
            this.Shutdown(1);
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        this.EndSession();
        try
        {
            (ServiceConfigurator.ServiceProvider as IDisposable)?.Dispose();
        }
        catch (Exception ex)
        {
            Logger.Warning(ex, "Failed to dispose services on exit.");
        }

        // Released on the UI thread, which owns the mutex.
        this.singleInstanceManager?.Dispose();
        Logger.Information("Application exited with code {ExitCode}.", e.ApplicationExitCode);
        Log.CloseAndFlush();
        base.OnExit(e);
    }

    public void Restart()
    {
        Logger.Information("Restarting application.");
        this.EndSession();
        // The new process must find the single-instance mutex free, or it would only signal this
        // one and exit.
        this.singleInstanceManager?.Dispose();
        try
        {
            Process.Start(new ProcessStartInfo(Environment.ProcessPath!) { UseShellExecute = false });
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed to start a new instance for restart.");
        }

        this.ShutdownApp();
    }

    public void ShutdownApp()
    {
        Logger.Information("Application shutdown requested.");
        this.Shutdown();
    }

    private static async Task<CoreWebView2Environment> CreateWebViewEnvironmentAsync(IAppSettingsService settings)
    {
        var userDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Valnonia Messaging", "WebView2");
        var arguments = new List<string>();
        if (!string.IsNullOrWhiteSpace(settings.ProxyPacUrl))
        {
            arguments.Add("--proxy-pac-url=" + settings.ProxyPacUrl.Trim());
        }

        if (!settings.IsHardwareAccelerationEnabled)
        {
            arguments.Add("--disable-gpu");
        }

        Logger.Information("Creating WebView2 environment in {UserDataFolder} with arguments '{Arguments}'.", userDataFolder, string.Join(" ", arguments));
        var options = new CoreWebView2EnvironmentOptions(string.Join(" ", arguments));
        return await CoreWebView2Environment.CreateAsync(null, userDataFolder, options);
    }

    /// <summary>
    /// Marks the session as ended normally, once, so the next start does not report it as killed.
    /// </summary>
    private void EndSession()
    {
        if (this.sessionEnded || ServiceConfigurator.ServiceProvider == null) return;
        this.sessionEnded = true;

        this.WriteSessionState("GracefulExit");
        try
        {
            ServiceConfigurator.ServiceProvider.GetRequiredService<IAnalyticsService>().TrackSessionEvent("End", "Closed");
        }
        catch (Exception ex)
        {
            Logger.Warning(ex, "Failed to track session End event.");
        }
    }

    /// <summary>
    /// The tombstone read by ServiceConfigurator at the next start.
    /// </summary>
    private void WriteSessionState(string state)
    {
        try
        {
            this.configurationProvider?.SetValue(SettingSource.Hkcu, "LastSessionState", state);
        }
        catch (Exception ex)
        {
            Logger.Warning(ex, "Failed to write session state {State}.", state);
        }
    }

    private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        // Left unhandled, so the process still ends and the domain handler below flushes the log.
        Logger.Fatal(e.Exception, "Unhandled exception on the UI thread.");
        this.WriteSessionState("Crash");
    }

    private void OnDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        Logger.Fatal(e.ExceptionObject as Exception, "Unhandled exception; terminating: {IsTerminating}.", e.IsTerminating);
        this.WriteSessionState("Crash");
        Log.CloseAndFlush();
    }
}
