using System.Text.Json;
using Serilog;
using Valnonia.Messaging.Core.Api.Handlers;
using Valnonia.Messaging.Core.Application.DTOs.Notification;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Core.Application.Notifications;

/// <summary>
/// Handles "show-toast" (one toast object, also handed over by NotificationHost.Show) and forwards
/// toast clicks and replies: a click reaches the page through the bridge and brings the main window
/// to the front; a reply is posted to the page as <c>{ "type": "toast-reply", "id", "replyText" }</c>.
/// </summary>
public class ToastNotificationsManagerService : IToastNotificationsManagerService
{
    private static readonly ILogger Logger = Log.ForContext<ToastNotificationsManagerService>();
    private readonly ShowToastBatchHandler toastBatchHandler;
    private readonly IManaSSFBridge bridge;
    private readonly IBringToFrontService bringToFrontService;
    private readonly IWebMessageService webMessageService;

    public ToastNotificationsManagerService(
        ICustomToastNotificationManager customToastManager,
        INativeToastService nativeToastService,
        IAppSettingsService appSettingsService,
        IManaSSFBridge bridge,
        IBringToFrontService bringToFrontService,
        IWebMessageService webMessageService)
    {
        // A single toast is shown as a batch of one, so it gets the same style choice and callbacks.
        this.toastBatchHandler = new ShowToastBatchHandler(customToastManager, nativeToastService, appSettingsService, this);
        this.bridge = bridge;
        this.bringToFrontService = bringToFrontService;
        this.webMessageService = webMessageService;
    }

    public event Action<int, string>? OnToastReplied;

    public event Action<int, IToastNotificationViewModel>? OnClickAction;

    public string MessageType => "show-toast";

    public Task HandleAsync(JsonElement payload, IWebMessageService webMessageService)
    {
        return this.toastBatchHandler.HandleAsync(JsonSerializer.SerializeToElement(new[] { payload }), webMessageService);
    }

    public void TriggerToastReplied(int id, string replyText)
    {
        Logger.Information("Toast {Id} replied.", id);
        this.OnToastReplied?.Invoke(id, replyText);
        this.webMessageService.PostMessage(new { type = "toast-reply", id, replyText });
    }

    public void TriggerToastClicked(int id, IToastNotificationViewModel toast)
    {
        Logger.Information("Toast {Id} clicked.", id);
        this.OnClickAction?.Invoke(id, toast);
        this.bringToFrontService.BringToFront("main", "toast-click");
        // The bridge logs its own failures, so the returned task is not awaited.
        _ = this.bridge.SendToastClick(id, toast);
    }
}
