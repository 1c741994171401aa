using Serilog;
using Valnonia.Messaging.Core.Application.DTOs.Notification;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Services.Notification {
    /// <summary>
    /// Manages the display of custom, non-blocking, WPF-based notifications (toasts)
    /// that slide in from the system tray.
    /// </summary>
    public class CustomToastNotificationManager : ICustomToastNotificationManager {
        private static readonly ILogger Logger = Log.ForContext<CustomToastNotificationManager>();
        private readonly ICustomToastWindowFactory toastWindowFactory;
        private readonly IDispatcherService dispatcherService;
        private readonly INotificationDisplayManager notificationDisplayManager;

        public CustomToastNotificationManager(
            ICustomToastWindowFactory toastWindowFactory,
            IDispatcherService dispatcherService,
            INotificationDisplayManager notificationDisplayManager) {
            this.toastWindowFactory = toastWindowFactory;
            this.dispatcherService = dispatcherService;
            this.notificationDisplayManager = notificationDisplayManager;
        }

        /// <summary>
        /// Displays the custom toast notification on the UI thread.
        /// </summary>
        public virtual void ShowToast(IToastNotificationViewModel toastNotificationView) {
            // Runs on the UI thread; any exception is logged and swallowed so a failing toast does
            // not reach the caller.
            dispatcherService.Invoke(() => {
                try {
                    // The tag falls back to the Id and is used only for logging here; matching an
                    // existing toast is left to the display manager.
                    var toastTag = toastNotificationView.Tag ?? toastNotificationView.Id.ToString();
                    Logger.Information("Creating new custom toast with Tag: {ToastTag}", toastTag);

                    // 1. Try to update an existing toast window first to avoid duplicates and redundant animations.
                    if(notificationDisplayManager.TryUpdateExistingToast(toastNotificationView)) {
                        // This logs the Id, not the tag computed above, so the two log lines can
                        // show different values.
                        Logger.Information("Successfully updated existing toast with Tag: {ToastTag}.", toastNotificationView.Id);
                        return;
                    }

                    // 2. If no existing toast was found, show a completely new toast.
                    var newToastWindow = toastWindowFactory.Create(toastNotificationView, notificationDisplayManager);
                    // Each unmatched notification gets its own window; unlike call windows,
                    // several toasts may be shown together.
                    notificationDisplayManager.Show(newToastWindow);
                }
                catch(Exception ex) {
                    Logger.Error(ex, "Error in CustomToastNotificationManager.ShowToast");
                }
            });
        }
    }
}
