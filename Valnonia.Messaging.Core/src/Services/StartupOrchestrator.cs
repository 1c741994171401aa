/*
 * Decides at startup whether the pod URL must be asked for, then registers the OS protocol
 * handlers. Execute first applies any /POD_URL: command-line override, then checks where PodUrl
 * came from. A policy-managed value is used as it is, while a default, empty or
 * <tenant>-containing value opens the configuration window. Cancelling that window shuts the app
 * down and makes Execute return false; otherwise Execute returns true, even if protocol
 * registration fails. StartAsync does no work.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Core.Services;

/// <summary>
/// Default orchestrator for startup decisions.
/// </summary>
public class StartupOrchestrator : IStartupOrchestrator
{
    private static readonly ILogger Logger = Log.ForContext<StartupOrchestrator>();
    private readonly IAppHost application;
    private readonly IConfigurationProvider configurationProvider;
    private readonly IAppSettingsService appSettingsService;
    private readonly IWindowFactory windowFactory;
    private readonly IPackageService packageService;
    private readonly IPackagedSettingsService? packagedSettingsService;
    private readonly IProtocolRegistrationService protocolRegistrationService;

    public StartupOrchestrator(
        IAppHost application,
        IConfigurationProvider configurationProvider,
        IAppSettingsService appSettingsService,
        IWindowFactory windowFactory,
        IPackageService packageService,
        IProtocolRegistrationService protocolRegistrationService,
        IPackagedSettingsService? packagedSettings = null)
    {
        this.application = application;
        this.configurationProvider = configurationProvider;
        this.appSettingsService = appSettingsService;
        this.windowFactory = windowFactory;
        this.packageService = packageService;
        this.packagedSettingsService = packagedSettings;
        this.protocolRegistrationService = protocolRegistrationService;
    }

    public Task StartAsync()
    {
        return Task.CompletedTask;
    }

    public bool Execute(string[] commandLineArgs)
    {
        // This must run before the source is read. A command-line URL then has the CommandLine
        // source and skips the prompt unless it contains <tenant>.
        ProcessCommandLineArgs(commandLineArgs);

        var podUrlSource = appSettingsService.GetSettingSource("PodUrl");
        // A value from HKCU or HKLM policy skips the prompt entirely, even when it is empty or
        // contains <tenant>.
        var isGpoManaged = podUrlSource is Interfaces.SettingSource.GpoHkcu or Interfaces.SettingSource.GpoHklm;

        Logger.Information("StartupOrchestrator: PodUrl='{PodUrl}', Source={Source}, IsGpoManaged={IsGpo}",
            appSettingsService.PodUrl, podUrlSource, isGpoManaged);

        if (!isGpoManaged)
        {
            // A Default source opens the window even when the default value is a non-empty URL.
            var isDefaultOrMissingUrl = podUrlSource == Interfaces.SettingSource.Default;

            if (isDefaultOrMissingUrl || string.IsNullOrEmpty(appSettingsService.PodUrl) || appSettingsService.PodUrl.Contains("<tenant>"))
            {
                Logger.Information("StartupOrchestrator: Decision - Show configuration window.");
                if (!HandleFirstRunConfiguration()) return false;
            }
        }

        Logger.Information("StartupOrchestrator: Decision - Skip configuration window.");

        // Always register the OS-level protocol handlers.
        try
        {
            // A failure here is only logged, and Execute still returns true.
            protocolRegistrationService.RegisterProtocols(null);
        }
        catch (Exception ex)
        {
            Logger.Warning(ex, "Failed to register protocol handlers.");
        }

        return true;
    }

    /// <summary>
    /// The result is compared to true, so both false and null count as cancel. The URL goes to the
    /// settings service and is persisted to packaged settings when the app is packaged, or else to
    /// the HKCU store. In a packaged app with no packaged settings service, nothing is persisted
    /// there.
    /// </summary>
    private bool HandleFirstRunConfiguration()
        {
        Logger.Information("HandleFirstRunConfiguration called. No configuration found.");
        var (result, podUrl) = windowFactory.ShowConfigurationWindow(appSettingsService.PodUrl);

        if (result == true)
            {
            appSettingsService.SetPodUrl(podUrl);

            if (packageService.IsPackaged)
            {
                packagedSettingsService?.SetString("PodUrl", podUrl);
            }
            else
            {
                configurationProvider.SetValue(Interfaces.SettingSource.Hkcu, "PodUrl", podUrl);
            }

            Logger.Information("User provided PodUrl: {PodUrl}. Saved to HKCU.", podUrl);
            return true;
            }

        Logger.Information("User cancelled the configuration. Application will exit.");
        application.ShutdownApp();
        return false;
    }

    private void ProcessCommandLineArgs(string[] args)
    {
        var podUrlArg = args.FirstOrDefault(arg => arg.StartsWith("/POD_URL:", StringComparison.OrdinalIgnoreCase));
        if (!string.IsNullOrEmpty(podUrlArg))
        {
            string? urlFromCommandLine = podUrlArg.Substring("/POD_URL:".Length);
            if (!string.IsNullOrWhiteSpace(urlFromCommandLine))
            {
                Logger.Information("PodUrl provided via command line, overriding other settings: {PodUrl}", urlFromCommandLine);
                appSettingsService.SetPodUrlFromSource(urlFromCommandLine, Interfaces.SettingSource.CommandLine);
            }
            else
            {
                Logger.Warning("Command line argument /POD_URL: was provided without a value. Ignoring.");
            }
        }
    }
}
