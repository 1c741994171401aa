using System.Text.Json;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Core.Api.Handlers;

/// <summary>
/// Handles "update-screen-settings": stores the notificationPosition and notificationDisplay the
/// page chose, so later toasts are placed there. It is the write side of "screen-settings-get".
/// </summary>
public class UpdateScreenSettingsHandler : IApiHandler
{
    private static readonly ILogger Logger = Log.ForContext<UpdateScreenSettingsHandler>();
    private readonly IAppSettingsService appSettingsService;

    public UpdateScreenSettingsHandler(IAppSettingsService appSettingsService)
    {
        this.appSettingsService = appSettingsService;
    }

    public string MessageType => "update-screen-settings";

    public Task HandleAsync(JsonElement payload, IWebMessageService webMessageService)
    {
        // "screen-settings-get" sends the position lower-cased, so any casing of a corner name is
        // stored as its NotificationCorner name, such as "TopRight"; other values are ignored.
        if (payload.TryGetProperty("notificationPosition", out var positionElement))
        {
            var position = Enum.GetNames<NotificationCorner>()
                .FirstOrDefault(name => name.Equals(positionElement.ToString(), StringComparison.OrdinalIgnoreCase));
            if (position != null)
            {
                this.appSettingsService.NotificationPosition = position;
            }
            else
            {
                Logger.Warning("Ignoring unknown notification position {Position}.", positionElement.ToString());
            }
        }

        // The display is a 1-based screen number, sent as a string or a number.
        if (payload.TryGetProperty("notificationDisplay", out var displayElement)
            && displayElement.ValueKind is JsonValueKind.String or JsonValueKind.Number
            && !string.IsNullOrEmpty(displayElement.ToString()))
        {
            this.appSettingsService.NotificationDisplay = displayElement.ToString();
        }

        return Task.CompletedTask;
    }
}
