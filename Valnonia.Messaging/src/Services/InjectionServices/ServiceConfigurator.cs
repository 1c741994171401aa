/*
 * Builds the application's dependency-injection container, stores the built provider in the static
 * ServiceProvider property and then runs startup bookkeeping. Objects the caller already created
 * are registered as fixed instances, while the rest are type or factory registrations that the
 * container constructs lazily on first resolution. Several concrete singletons are exposed under
 * an interface through forwarding factories, so interface and class lookups share one object.
 * After the build, four services are placed in the app service registry, a registry value left by
 * the previous session is checked and reported to analytics, and a session start is tracked.
 */
namespace Valnonia.Messaging.Services.InjectionServices {
    using System;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Web.WebView2.Core;
    using Serilog;

    /// <summary>
    /// Central service configuration for dependency injection.
    /// </summary>
    public static class ServiceConfigurator {
        /// <summary>
        /// Gets or sets the global service provider.
        /// </summary>
        public static IServiceProvider ServiceProvider { get; set; }

        /// <summary>
        /// Registers all application services and builds the service provider.
        /// </summary>
        public static void Configure(Valnonia.Messaging.Core.Interfaces.IAppHost appHost, IRegistryConfigurationService registryConfig, Valnonia.Messaging.Core.Interfaces.IPackageService packageService, Valnonia.Messaging.Core.Interfaces.IPackagedSettingsService packagedSettings, Valnonia.Messaging.Core.Interfaces.IAppSettingsService appSettings, Valnonia.Messaging.Interfaces.ILoggingService loggingService, CoreWebView2Environment webViewEnvironment, Valnonia.Messaging.Core.Interfaces.IConfigurationProvider configurationProvider) {
            // Registrations only accumulate here. No service object is constructed until the
            // provider is built and something resolves it, so factories may refer to services
            // registered further down.
            var services = new ServiceCollection();

            // Core services and abstractions
            services.AddSingleton(appHost);
            // Instance registrations are keyed by the argument's static type. For example,
            // registryConfig is stored under IRegistryConfigurationService and webViewEnvironment
            // under CoreWebView2Environment, which are the exact types the MainWindow factory
            // later requests.
            services.AddSingleton(registryConfig);
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.IPackageService>(packageService);
            // The container rejects a null instance, so this service is registered only when one
            // was supplied. MainWindow therefore resolves it with GetService, which yields null
            // when it is absent, rather than GetRequiredService.
            if (packagedSettings != null) {
                services.AddSingleton<Valnonia.Messaging.Core.Interfaces.IPackagedSettingsService>(packagedSettings);
            }
            services.AddSingleton(appSettings);
            services.AddSingleton(configurationProvider);
            services.AddSingleton(loggingService);
            services.AddSingleton(webViewEnvironment);
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.IFileSystemService, FileSystemService>();
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.IMessageBoxService, MessageBoxService>();
            // The WPF dispatcher is read when the service is first resolved, not at registration,
            // so a System.Windows.Application must be current by then.
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.IDispatcherService>(sp => new DispatcherService(System.Windows.Application.Current.Dispatcher));
            services.AddSingleton<IWebView2Service, WebView2Service>();
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.IWebMessageService, Valnonia.Messaging.Api.WebMessageService>();
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.IPodReachabilityChecker, Valnonia.Messaging.Core.Services.PodReachabilityChecker>();
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.INetworkErrorService, Valnonia.Messaging.Core.Services.NetworkErrorService>();
            // This registry is resolved right after the build to receive the four services listed
            // there.
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.IAppServiceRegistry, AppServiceRegistry>();
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.IProtocolHandlerService, Valnonia.Messaging.Core.Services.ProtocolHandlerService>();

            // --- Domain & SSF Services ---
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.IManaSSFBridge, Valnonia.Messaging.Api.ManaSSFBridge>();
            // Both readiness interfaces forward to the bridge singleton, so every consumer sees
            // one bridge and one ready state. Mapping either interface straight to ManaSSFBridge
            // would create a second, independent bridge.
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.IClientReadyReceiver>(sp => sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IManaSSFBridge>());
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.IClientReadyState>(sp => sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IManaSSFBridge>());

            // Readiness is passed as a delegate, not a bool, so PresenceService reads the bridge's
            // current IsClientReady on each call instead of the value at construction, which is
            // normally still false.
            services.AddSingleton(sp => new Valnonia.Messaging.Core.Services.PresenceService(
                sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IManaSSFBridge>(),
                () => sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IClientReadyState>().IsClientReady));
            // The interface forwards to the concrete singleton above, so consumers of
            // IPresenceService and the registry call at the end of Configure get the same object.
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.IPresenceService>(sp => sp.GetRequiredService<Valnonia.Messaging.Core.Services.PresenceService>());

            // The concrete registration is kept because the registry step resolves BadgeService by
            // class. The interface line below forwards to it rather than creating a second
            // instance.
            services.AddSingleton<Valnonia.Messaging.Core.Services.BadgeService>();
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.IBadgeService>(sp => sp.GetRequiredService<Valnonia.Messaging.Core.Services.BadgeService>());

            // The same forwarding pattern lets the session-tracking code reach the
            // AnalyticsService instance through IAnalyticsService.
            services.AddSingleton<Valnonia.Messaging.Core.Services.AnalyticsService>();
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.IAnalyticsService>(sp => sp.GetRequiredService<Valnonia.Messaging.Core.Services.AnalyticsService>());

            // --- Desktop & Windows Services ---
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.IAutoLaunchService, AutoLaunchService>();
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.IStartupTaskService, StartupTaskService>();
            // Type registrations such as this one are built by the container from its other
            // registrations. A constructor parameter with no registration makes resolution throw
            // when the service is first requested.
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.IStartupOrchestrator, Valnonia.Messaging.Core.Services.StartupOrchestrator>();
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.IPermissionRequestHandler, PermissionRequestHandler>();
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.ISaveFileDialogServiceFactory, SaveFileDialogServiceFactory>();
            services.AddSingleton<Valnonia.Messaging.Core.Services.TroubleshootingService>();
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.ITroubleshootingService>(sp => sp.GetRequiredService<Valnonia.Messaging.Core.Services.TroubleshootingService>());
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.IWindowFactory, WindowFactory>();

            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.IApplicationWindowProvider, ApplicationWindowProvider>();
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.IBringToFrontService, BringToFrontService>();
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.IFlashInTaskbarService, FlashInTaskbarService>();
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.INativeWindowApi, NativeWindowApi>();
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.IThemeService, ThemeService>();
            // The CultureChanged handler is attached only when the manager is created by this
            // factory. It calls Refresh on the shared TranslationSource so UI bindings pick up the
            // new culture. The manager lives as long as the provider, so the handler is never
            // detached.
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.ILocalizationManager>(sp =>
            {
                var manager = new Valnonia.Messaging.Core.Services.LocalizationManager(
                    sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IAppSettingsService>());
                manager.CultureChanged += (s, e) =>
                {
                    Valnonia.Messaging.UI.Localization.TranslationSource.Instance.Refresh();
                };
                return manager;
            });
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.IProtocolRegistrationService, ProtocolRegistrationService>();
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.IUserIdleDetector, UserIdleDetector>();
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.IDispatcherTimerFactory, DispatcherTimerFactory>();
            // An explicit factory pins the five dependencies passed to UserActivityService.
            // Resolving it also creates the bridge, idle detector, timer factory, dispatcher
            // service and web message service if they do not exist yet.
            services.AddSingleton(sp => new Valnonia.Messaging.Core.Services.UserActivityService(
                sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IManaSSFBridge>(),
                sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IUserIdleDetector>(),
                sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IDispatcherTimerFactory>(),
                sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IDispatcherService>(),
                sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IWebMessageService>()));
            // Forwards to the concrete UserActivityService, which is also the instance handed to
            // the registry after the build.
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.IUserActivityService>(sp => sp.GetRequiredService<Valnonia.Messaging.Core.Services.UserActivityService>());

            // MiniView
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.IMiniViewService>(sp => new MiniViewService(
                sp.GetRequiredService<MainWindow>(),
                sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IManaSSFBridge>()));

            // Registered only under its class, so it can be resolved by ScreenCaptureService and
            // not through any interface.
            services.AddSingleton<ScreenCaptureService>();
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.IScreenSnippetService, ScreenSnippetService>();
            // Like PresenceService, NavigationService receives readiness as a delegate that
            // queries IClientReadyState on each call. The bridge itself arrives through the
            // IClientReadyReceiver interface.
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.INavigationService>(sp => new NavigationService(
                sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IPresenceService>(),
                sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IBadgeService>(),
                sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.INotificationDisplayManager>(),
                sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IClientReadyReceiver>(),
                sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IAppSettingsService>(),
                sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IMessageBoxService>(),
                sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IProtocolHandlerService>(),
                sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IMiniViewService>(),
                () => sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IClientReadyState>().IsClientReady));
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.IClipboardService, ClipboardService>();
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.IScreenService, ScreenService>();
            services.AddSingleton<Valnonia.Messaging.Interfaces.ISnippetWindowFactory, SnippetWindowFactory>();
            // The system tray's dependencies are supplied by NotifyIconAdapter, while
            // SystemTrayService below is resolvable only by its class.
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.ISystemTrayDependencies, NotifyIconAdapter>();
            services.AddSingleton<SystemTrayService>();
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.ITaskbarUIFactory, TaskbarUIFactory>();
            // TaskbarItemInfo is read from the MainWindow singleton when this adapter is first
            // resolved, which forces the window to exist at that point.
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.ITaskbarItemInfo>(sp => new TaskbarItemInfoAdapter(sp.GetRequiredService<MainWindow>().TaskbarItemInfo));
            services.AddSingleton<TaskbarIntegrationService>();
            // The single MainWindow instance fills both constructor parameters.
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.IFullscreenManager>(sp => new FullscreenManager(
                sp.GetRequiredService<MainWindow>(),
                sp.GetRequiredService<MainWindow>()));
            // One WebViewAdapter is created inside this factory around the main window's webView.
            // Because MenuActionService is a singleton, that adapter lives as long as the service.
            services.AddSingleton(sp => new Valnonia.Messaging.Core.Services.MenuActionService(
                sp.GetRequiredService<MainWindow>(),
                new WebViewAdapter(sp.GetRequiredService<MainWindow>().webView),
                sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IAppSettingsService>(),
                sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IMessageBoxService>(),
                sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IAutoLaunchService>(),
                sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.ITroubleshootingService>(),
                sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IMiniViewService>(),
                sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IWindowFactory>(),
                sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IFullscreenManager>(),
                sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IBringToFrontService>(),
                sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IApplicationWindowProvider>(),
                sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IAppHost>()));
            // Forwards to the MenuActionService singleton, so menu consumers share its state.
            services.AddSingleton<Valnonia.Messaging.Core.Interfaces.IMenuActionDependencies>(sp =>
                sp.GetRequiredService<Valnonia.Messaging.Core.Services.MenuActionService>());

            // MainWindow registration after all dependencies
            services.AddSingleton(sp => new MainWindow(
                sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IAppSettingsService>(),
                sp.GetRequiredService<IRegistryConfigurationService>(),
                sp.GetRequiredService<CoreWebView2Environment>(),
                sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IPackageService>(),
                sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IBadgeService>(),
                sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IThemeService>(),
                sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IAnalyticsService>(),
                sp.GetService<Valnonia.Messaging.Core.Interfaces.IPackagedSettingsService>(),
                sp.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IScreenService>()));

            // Adds further registrations to this same collection before the build, so they become
            // part of ServiceProvider and the factories above can resolve them.
            NotificationInjectionService.Configure(services);

            // Build the provider
            ServiceProvider = services.BuildServiceProvider();

            // Register services in the dynamic observable registry (UserActivityService, BadgeService, PresenceService, AnalyticsService)
            var registry = ServiceProvider.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IAppServiceRegistry>();
            // Resolving these four services here constructs them, and their dependency chains,
            // during Configure rather than on first use. For UserActivityService that chain
            // includes the dispatcher service, so a WPF Application must already be current.
            registry.RegisterService(ServiceProvider.GetRequiredService<Valnonia.Messaging.Core.Services.UserActivityService>());
            registry.RegisterService(ServiceProvider.GetRequiredService<Valnonia.Messaging.Core.Services.BadgeService>());
            registry.RegisterService(ServiceProvider.GetRequiredService<Valnonia.Messaging.Core.Services.PresenceService>());
            registry.RegisterService(ServiceProvider.GetRequiredService<Valnonia.Messaging.Core.Services.AnalyticsService>());

            // Evaluate session state tombstone key on startup (abnormal exit detection)
            try {
                // Any exception from resolving services or reading or writing the registry inside
                // this block is logged as a warning and does not stop startup. In that case the
                // "Active" marker may not get written.
                var registryService = ServiceProvider.GetRequiredService<IRegistryConfigurationService>();
                var analytics = ServiceProvider.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IAnalyticsService>();

                // The lookup falls back to "GracefulExit" when no value exists, and "as string"
                // turns a non-string value into null. Only "Active" and "Crash" lead to tracking.
                // For example, "Active" tracks an End event with "Closed" and "ForceKilled",
                // "Crash" tracks a crash event, and "GracefulExit", null or any other text tracks
                // nothing before the value is overwritten with "Active".
                string lastState = registryService.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Valnonia\Valnonia Messaging", "LastSessionState", "GracefulExit") as string;
                if (lastState == "Active") {
                    Serilog.Log.Information("Detected abnormal exit/force-kill of previous session. Tracking retroactive End event.");
                    analytics.TrackSessionEvent("End", "Closed", "ForceKilled");
                } else if (lastState == "Crash") {
                    Serilog.Log.Information("Detected unhandled exception crash of previous session. Tracking retroactive sda_crash event.");
                    analytics.TrackCrashEvent("renderer", "main", "crashed");
                }

                // Always start with "Active" tombstone to detect future crashes
                registryService.SetValue(@"HKEY_CURRENT_USER\SOFTWARE\Valnonia\Valnonia Messaging", "LastSessionState", "Active", Microsoft.Win32.RegistryValueKind.String);
            } catch (Exception ex) {
                // The warning is the only result of a failure here. Execution continues to the
                // session start tracking below.
                Serilog.Log.Warning(ex, "Failed to evaluate session state tombstone on startup.");
            }

            // Track the session start
            try {
                // This runs in its own try block, so a failure in the tombstone check does not
                // prevent it. It also runs after any retroactive End or crash event, so the
                // previous session's outcome is tracked before the new session's Start.
                ServiceProvider.GetRequiredService<Valnonia.Messaging.Core.Interfaces.IAnalyticsService>().TrackSessionEvent("Start", null, null);
            } catch (Exception ex) {
                // Log here is Serilog's static logger via the using directive, the same one
                // written to as Serilog.Log above.
                Log.Warning(ex, "Failed to track session Start event on startup.");
            }
        }
    }
}
