/*
 * Shows a batch of notifications sent in a "show-toast-batch" message. Each deserialized entry
 * with a title gets reply and click callbacks that report back through the toast notifications
 * manager service. It is then shown as a custom or native toast, depending on the notification
 * style setting. Toasts appear one after another, and any failure is logged with the raw payload.
 */
using System.Text.Json;
using Serilog;
using Valnonia.Messaging.Core.Application.DTOs.Notification;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Core.Api.Handlers;

public class ShowToastBatchHandler : IApiHandler
{
    private static readonly ILogger Logger = Log.ForContext<ShowToastBatchHandler>();
    private readonly ICustomToastNotificationManager customToastManager;
    private readonly INativeToastService nativeToastService;
    private readonly IAppSettingsService appSettingsService;
    private readonly IToastNotificationsManagerService toastNotificationsManagerService;

    public ShowToastBatchHandler(
        ICustomToastNotificationManager customToastManager,
        INativeToastService nativeToastService,
        IAppSettingsService appSettingsService,
        IToastNotificationsManagerService toastNotificationsManagerService)
    {
        this.customToastManager = customToastManager;
        this.nativeToastService = nativeToastService;
        this.appSettingsService = appSettingsService;
        this.toastNotificationsManagerService = toastNotificationsManagerService;
    }

    public string MessageType => "show-toast-batch";

    public async Task HandleAsync(JsonElement payload, IWebMessageService webMessageService)
    {
        try
        {
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            var toastList = JsonSerializer.Deserialize<List<IToastNotificationViewModel>>(payload, options);

            if (toastList != null)
            {
                // The style is read once, so every toast in a batch uses the same display path
                // even if the setting changes while the batch is running.
                var notificationStyle = this.appSettingsService.NotificationStyle;

                foreach (var toast in toastList)
                {
                    // Null entries and toasts with a null or empty title are skipped, with no
                    // callbacks, display or delay.
                    if (toast != null && !string.IsNullOrEmpty(toast.Title))
                    {
                        // Each foreach iteration has its own toast variable, so each callback
                        // reports the Id of the toast it was attached to.
                        toast.OnReply = (replyText) =>
                        {
                            this.toastNotificationsManagerService.TriggerToastReplied(toast.Id, replyText);
                        };

                        toast.OnClickAction = () =>
                        {
                            this.toastNotificationsManagerService.TriggerToastClicked(toast.Id, toast);
                        };

                        if (notificationStyle == "custom")
                        {
                            Logger.Information("Showing custom toast from batch: {Title} (ID: {Id})", toast.Title, toast.Id);
                            this.customToastManager.ShowToast(toast);
                        }
                        else
                        {
                            // Native toast
                            Logger.Information("Showing native toast from batch: {Title} (ID: {Id})", toast.Title, toast.Id);
                            this.nativeToastService.ShowToast(toast);
                        }

                        // Each shown toast is followed by a 25 ms wait, so a batch of four
                        // displayed toasts takes at least about 100 ms.
                        await Task.Delay(25);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed to handle 'show-toast-batch' API request with payload: {Payload}", payload.GetRawText());
        }
    }
}
