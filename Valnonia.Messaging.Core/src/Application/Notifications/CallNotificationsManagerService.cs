using System.Text.Json;
using Serilog;
using Valnonia.Messaging.Core.Application.DTOs.Notification;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Core.Application.Notifications;

/// <summary>
/// Handles "show-call-notification": shows the call popup for the payload's call and reports
/// accept, reject and click back to the page through the bridge. A payload of
/// <c>{ "action": "close" }</c> closes the call popup instead.
/// </summary>
public class CallNotificationsManagerService : ICallNotificationsManagerService
{
    private static readonly ILogger Logger = Log.ForContext<CallNotificationsManagerService>();
    private readonly ICustomCallNotificationManager callNotificationManager;
    private readonly IManaSSFBridge bridge;

    public CallNotificationsManagerService(ICustomCallNotificationManager callNotificationManager, IManaSSFBridge bridge)
    {
        this.callNotificationManager = callNotificationManager;
        this.bridge = bridge;
    }

    public string MessageType => "show-call-notification";

    public Task HandleAsync(JsonElement payload, IWebMessageService webMessageService)
    {
        try
        {
            if (payload.TryGetProperty("action", out var action) && action.ToString() == "close")
            {
                Logger.Information("Closing the call notification.");
                this.callNotificationManager.CloseToast();
                return Task.CompletedTask;
            }

            var viewModel = payload.Deserialize<CallNotificationViewModel>()!;
            // The call window invokes this for each button without a null check; the bridge logs
            // its own failures, so the returned task is not awaited.
            viewModel.sendCallNotificationCallback = result => _ = this.bridge.SendCallNotificationCallback(viewModel.Id, result, viewModel);
            Logger.Information("Showing call notification {Id}.", viewModel.Id);
            this.callNotificationManager.ShowToast(viewModel);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed to handle 'show-call-notification' with payload: {Payload}", payload.GetRawText());
        }

        return Task.CompletedTask;
    }
}
