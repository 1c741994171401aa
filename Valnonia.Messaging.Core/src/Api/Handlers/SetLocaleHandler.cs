/*
 * Changes the application culture to the locale named in a "set-locale" message; an absent, null
 * or blank locale is logged and ignored.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Core.Api.Handlers;

public class SetLocaleHandler : IApiHandler
{
    private static readonly ILogger Logger = Log.ForContext<SetLocaleHandler>();
    private readonly ILocalizationManager localizationManager;

    public SetLocaleHandler(ILocalizationManager localizationManager)
    {
        this.localizationManager = localizationManager;
    }

    public string MessageType => "set-locale";

    public Task HandleAsync(JsonElement payload, IWebMessageService webMessageService)
    {
        try
        {
            // Matching is case-insensitive, so "Locale" and "LOCALE" also fill the property.
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            var request = JsonSerializer.Deserialize<SetLocalePayload>(payload, options);

            // A payload of JSON null deserializes to null, which makes the locale null and sends
            // it to the warning branch, as does {"locale":"  "}.
            var locale = request?.Locale;
            if (string.IsNullOrWhiteSpace(locale))
            {
                Logger.Warning("set-locale received with no locale field; ignoring. Payload: {Payload}", payload.GetRawText());
                return Task.CompletedTask;
            }

            Logger.Information("Setting locale to {Locale}", locale);
            this.localizationManager.SetCulture(locale);
        }
        catch (JsonException ex)
        {
            // Only JsonException is caught here; exceptions from SetCulture are not handled in
            // this method.
            Logger.Warning(ex, "Failed to deserialize set-locale payload: {Payload}", payload.GetRawText());
        }

        return Task.CompletedTask;
    }

    private sealed class SetLocalePayload
    {
        [JsonPropertyName("locale")]
        public string? Locale { get; set; }
    }
}
