/*
 * Tracks one active call notification window. ShowToast either updates the window it already holds
 * or creates one through the factory and hands it to the display manager. CloseToast closes that
 * window and forgets it. Both methods run their work through the dispatcher service and share the
 * activeCallWindow reference, which a Closed handler clears only while it still points at the
 * window that closed.
 */
using Serilog;
using Valnonia.Messaging.Core.Application.DTOs.Notification;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Services.Notification {
    public class CustomCallNotificationManager : ICustomCallNotificationManager {
        private static readonly ILogger Logger = Log.ForContext<CustomCallNotificationManager>();
        private readonly ICustomCallWindowFactory windowFactory;
        private readonly IDispatcherService dispatcherService;
        private readonly INotificationDisplayManager displayManager;
        /// <summary>
        /// Null when no call window is tracked. When it is set, the next ShowToast updates this
        /// window in place instead of creating another one.
        /// </summary>
        private ICustomCallWindow? activeCallWindow;

        public CustomCallNotificationManager(
            ICustomCallWindowFactory windowFactory,
            IDispatcherService dispatcherService,
            INotificationDisplayManager displayManager) {
            this.windowFactory = windowFactory;
            this.dispatcherService = dispatcherService;
            this.displayManager = displayManager;
        }

        public void ShowToast(ICallNotificationViewModel viewModel) {
            this.dispatcherService.Invoke(() => {
                try {
                    if(this.activeCallWindow != null) {
                        // Update existing window if active
                        Logger.Information("Updating existing call window for ID: {CallId}", viewModel.Id);
                        this.activeCallWindow.UpdateFromViewModel(viewModel);
                        return;
                    }

                    // Create and show a new window
                    Logger.Information("Creating and showing new call window for ID: {CallId}", viewModel.Id);
                    var callWindow = this.windowFactory.Create(viewModel, this.displayManager);
                    this.activeCallWindow = callWindow;

                    // Subscribe to Closed event to nullify the active reference, unless a newer
                    // call window has replaced it while this one faded out
                    this.activeCallWindow.Closed += (s, e) => {
                        if(this.activeCallWindow == callWindow) {
                            this.activeCallWindow = null;
                        }
                    };

                    this.displayManager.Show(this.activeCallWindow);
                }
                catch(Exception ex) {
                    // Errors from updating, creating or showing the window are logged here and not
                    // rethrown, so the caller of ShowToast never sees them.
                    Logger.Error(ex, "Error in CustomCallNotificationManager.ShowToast");
                }
            });
        }

        public void CloseToast() {
            this.dispatcherService.Invoke(() => {
                if(this.activeCallWindow != null) {
                    Logger.Information("Closing active call window.");
                    this.activeCallWindow.Close();
                    // Cleared right after Close so that the next ShowToast creates a fresh window
                    // even if this window's Closed handler has not run yet; that handler then
                    // finds a different or null reference and leaves it alone.
                    this.activeCallWindow = null;
                }
            });
        }
    }
}
