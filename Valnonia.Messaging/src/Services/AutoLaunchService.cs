/*
 * Keeps the app's launch-on-startup setting and the OS startup task in step, but only while the
 * task state is plain Enabled or Disabled. In any other state the setting and the task are both
 * left alone. InitializeAsync pushes the stored setting onto the task at startup, and
 * SetAutoLaunchAsync sends a user choice to EnableAutoLaunchAsync or DisableAutoLaunchAsync. Each
 * of those checks CanToggleAutoLaunchAsync again, writes the setting, then reads the state once
 * more and calls the task service only when a change is needed.
 */
using Serilog;
using Valnonia.Messaging.Core.Enums;
using Valnonia.Messaging.Core.Interfaces;
using System;
using System.Threading.Tasks;

namespace Valnonia.Messaging.Services
{
    public class AutoLaunchService : Valnonia.Messaging.Core.Interfaces.IAutoLaunchService
    {
        private static readonly ILogger Logger = Serilog.Log.ForContext<AutoLaunchService>();

        private readonly IAppSettingsService appSettingsService;
        private readonly IStartupTaskService startupTaskService;

        public AutoLaunchService(
            IAppSettingsService appSettingsService,
            IStartupTaskService startupTaskService
        )
        {
            this.appSettingsService = appSettingsService;
            this.startupTaskService = startupTaskService;
        }

        public async Task InitializeAsync()
        {
            try
            {
                // For a state such as EnabledByPolicy or null, the stored setting is not applied,
                // and it keeps whatever value it already had.
                if (!await CanToggleAutoLaunchAsync())
                {
                    Logger.Information(
                        "Startup task state is controlled externally. Skipping auto-launch sync."
                    );
                    return;
                }

                // The stored setting decides the direction. For example, a setting of true with
                // the task Disabled ends in RequestEnableAsync.
                if (appSettingsService.LaunchOnStartup)
                    await EnableAutoLaunchAsync();
                else
                    await DisableAutoLaunchAsync();
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so application startup carries on without
                // auto-launch being synced.
                Logger.Error(ex, "Failed to initialize auto-launch service.");
            }
        }

        /// <summary>
        /// EnabledByPolicy counts as enabled here even though CanToggleAutoLaunchAsync refuses to
        /// change it. A null state yields false.
        /// </summary>
        public async Task<bool> IsAutoLaunchEnabledAsync()
        {
            StartupTaskState? state = await startupTaskService.GetStateAsync();
            return state == StartupTaskState.Enabled
                || state == StartupTaskState.EnabledByPolicy;
        }

        public async Task<bool> CanToggleAutoLaunchAsync()
        {
            StartupTaskState? state = await startupTaskService.GetStateAsync();

            // Allow toggling when:
            // 1. State is Disabled (we can enable it)
            // 2. State is Enabled (we can disable it)
            // Block toggling in every other case (unknown state, or controlled by the user or by policy)
            return state == StartupTaskState.Enabled || state == StartupTaskState.Disabled;
        }

        public async Task SetAutoLaunchAsync(bool enabled)
        {
            if (enabled)
            {
                await EnableAutoLaunchAsync();
            }
            else
            {
                await DisableAutoLaunchAsync();
            }
        }

        public async Task EnableAutoLaunchAsync()
        {
            if (!await CanToggleAutoLaunchAsync())
            {
                return;
            }

            // The setting is written before the task call, so it stays true even if the request
            // below throws or does not enable the task.
            appSettingsService.LaunchOnStartup = true;

            try
            {
                StartupTaskState? state = await startupTaskService.GetStateAsync();
                // Only Disabled leads to a request. A task that is already Enabled needs nothing,
                // and the state is read again because it can change after the check above.
                if (state == StartupTaskState.Disabled)
                {
                    // The outcome of the request is not checked, so the task may still end up not
                    // enabled.
                    await startupTaskService.RequestEnableAsync();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to enable auto-launch.");
            }
        }

        public async Task DisableAutoLaunchAsync()
        {
            if (!await CanToggleAutoLaunchAsync())
            {
                return;
            }

            appSettingsService.LaunchOnStartup = false;

            try
            {
                StartupTaskState? state = await startupTaskService.GetStateAsync();
                // Only an Enabled task is disabled. Disabled is already the wanted state.
                if (state == StartupTaskState.Enabled)
                {
                    await startupTaskService.DisableAsync();
                }
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, and LaunchOnStartup has already been set
                // to false by this point.
                Logger.Error(ex, "Failed to disable auto-launch.");
            }
        }
    }
}
