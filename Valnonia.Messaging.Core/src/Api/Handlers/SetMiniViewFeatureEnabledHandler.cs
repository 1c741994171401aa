/*
 * Sets whether the mini view feature is enabled from the boolean "isMiniViewFeatureEnabled"
 * property of a "set-mini-view-feature-enabled" message.
 */
using System.Text.Json;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Core.Api.Handlers;

public class SetMiniViewFeatureEnabledHandler : IApiHandler
{
    private static readonly ILogger Logger = Log.ForContext<SetMiniViewFeatureEnabledHandler>();
    private readonly IMiniViewService miniViewService;

    public SetMiniViewFeatureEnabledHandler(IMiniViewService miniViewService)
    {
        this.miniViewService = miniViewService;
    }

    public string MessageType => "set-mini-view-feature-enabled";

    public Task HandleAsync(JsonElement payload, IWebMessageService webMessageService)
    {
        if (payload.TryGetProperty("isMiniViewFeatureEnabled", out var isEnabledElement))
        {
            // Checking for the two boolean kinds first keeps GetBoolean from throwing. Any other
            // value, such as the string "false" or 0, and a missing property all leave the feature
            // setting as it is.
            if (isEnabledElement.ValueKind == JsonValueKind.True || isEnabledElement.ValueKind == JsonValueKind.False)
            {
                var isEnabled = isEnabledElement.GetBoolean();
                Logger.Information("Setting mini view feature enabled: {IsEnabled}", isEnabled);
                this.miniViewService.SetMiniViewFeatureEnabled(isEnabled);
            }
        }

        return Task.CompletedTask;
    }
}
