/*
 * Turns the mini view on or off from the boolean "isMiniViewEnabled" property of a
 * "set-mini-view-enabled" message.
 */
using System.Text.Json;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Core.Api.Handlers;

public class SetMiniViewEnabledHandler : IApiHandler
{
    private static readonly ILogger Logger = Log.ForContext<SetMiniViewEnabledHandler>();
    private readonly IMiniViewService miniViewService;

    public SetMiniViewEnabledHandler(IMiniViewService miniViewService)
    {
        this.miniViewService = miniViewService;
    }

    public string MessageType => "set-mini-view-enabled";

    public Task HandleAsync(JsonElement payload, IWebMessageService webMessageService)
    {
        if (payload.TryGetProperty("isMiniViewEnabled", out var isEnabledElement))
        {
            // Only JSON true or false is accepted, which also keeps GetBoolean from throwing. A
            // string "true", a number, null or a missing property leaves the setting unchanged.
            if (isEnabledElement.ValueKind == JsonValueKind.True || isEnabledElement.ValueKind == JsonValueKind.False)
            {
                var isEnabled = isEnabledElement.GetBoolean();
                Logger.Information("Setting mini view enabled: {IsEnabled}", isEnabled);
                this.miniViewService.SetMiniViewEnabled(isEnabled);
            }
        }

        return Task.CompletedTask;
    }
}
