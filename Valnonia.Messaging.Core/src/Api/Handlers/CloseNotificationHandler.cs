/*
 * Closes one displayed toast named by the "notificationId" property of a "close-notification"
 * message, or logs a warning when that property is missing or empty.
 */
using System.Text.Json;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Core.Api.Handlers;

public class CloseNotificationHandler : IApiHandler
{
    private static readonly ILogger Logger = Log.ForContext<CloseNotificationHandler>();
    private readonly INotificationDisplayManager notificationDisplayManager;

    public CloseNotificationHandler(INotificationDisplayManager notificationDisplayManager)
    {
        this.notificationDisplayManager = notificationDisplayManager;
    }

    public string MessageType => "close-notification";

    public Task HandleAsync(JsonElement payload, IWebMessageService webMessageService)
    {
        if (payload.TryGetProperty("notificationId", out var idElement))
        {
            // ToString accepts any JSON kind: a string gives its value, a number such as 42 gives
            // "42", and JSON null gives an empty string, which falls into the empty-id warning
            // branch below.
            var id = idElement.ToString();
            if (!string.IsNullOrEmpty(id))
            {
                Logger.Information("Closing notification {NotificationId}", id);
                this.notificationDisplayManager.CloseToast(id);
            }
            else
            {
                Logger.Warning("Received 'close-notification' command with an empty notificationId.");
            }
        }
        else
        {
            Logger.Warning("Received 'close-notification' command but could not find 'notificationId' in the payload.");
        }

        return Task.CompletedTask;
    }
}
