/*
 * Wraps the Windows MSIX startup task, which launches the app at sign-in, behind the app's own
 * state enum. Each public method first checks the package service, and unpackaged runs skip the
 * Windows API, reporting Disabled or doing nothing. Reading the state catches failures and returns
 * null, while enabling and disabling let exceptions from the Windows calls reach the caller.
 */
using Serilog;
using Valnonia.Messaging.Core.Enums;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Services;
using Windows.ApplicationModel;
using StartupTaskState = Valnonia.Messaging.Core.Enums.StartupTaskState;

namespace Valnonia.Messaging.Services;

public class StartupTaskService : IStartupTaskService
{
    private static readonly ILogger Logger = Log.ForContext<StartupTaskService>();
    /// <summary>
    /// StartupTask.GetAsync looks tasks up by this id, so it must match a startup task declared in
    /// the package manifest.
    /// </summary>
    private const string StartupTaskId = "ValnoniaMessagingStartupId";
    private readonly IPackageService packageService;

    public StartupTaskService(IPackageService packageService)
    {
        this.packageService = packageService;
    }

    public async Task<StartupTaskState?> GetStateAsync()
    {
        if (!packageService.IsPackaged)
        {
            Logger.Debug("Skipping MSIX startup task state read: application is not packaged.");
            return StartupTaskState.Disabled;
        }

        try
        {
            var task = await StartupTask.GetAsync(StartupTaskId);
            return MapState(task.State);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed to read MSIX startup task state.");
            // Null means the state is unknown, which is different from the real Disabled that
            // unpackaged runs return.
            return null;
        }
    }

    public async Task<StartupTaskState> RequestEnableAsync()
    {
        if (!packageService.IsPackaged)
        {
            return StartupTaskState.Disabled;
        }

        var task = await StartupTask.GetAsync(StartupTaskId);
        // The returned state can stay disabled, for example DisabledByUser or DisabledByPolicy,
        // and the mapping passes it through unchanged.
        return MapState(await task.RequestEnableAsync());
    }

    public async Task DisableAsync()
    {
        if (!packageService.IsPackaged)
        {
            return;
        }

        var task = await StartupTask.GetAsync(StartupTaskId);
        // Disable is synchronous, so nothing is awaited after the lookup.
        task.Disable();
    }

    private StartupTaskState MapState(Windows.ApplicationModel.StartupTaskState state)
    {
        return state switch
        {
            Windows.ApplicationModel.StartupTaskState.Disabled => StartupTaskState.Disabled,
            Windows.ApplicationModel.StartupTaskState.Enabled => StartupTaskState.Enabled,
            Windows.ApplicationModel.StartupTaskState.DisabledByUser => StartupTaskState.DisabledByUser,
            Windows.ApplicationModel.StartupTaskState.DisabledByPolicy => StartupTaskState.DisabledByPolicy,
            Windows.ApplicationModel.StartupTaskState.EnabledByPolicy => StartupTaskState.EnabledByPolicy,
            _ => StartupTaskState.Disabled
        };
    }
}
