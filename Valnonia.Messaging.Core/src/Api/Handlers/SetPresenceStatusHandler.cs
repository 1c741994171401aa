/*
 * Updates the locally held presence status from a "get-my-presence" message carrying a "category"
 * field. The value is stored only when the payload actually contained a category.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Enums;

namespace Valnonia.Messaging.Core.Api.Handlers;

public class SetPresenceStatusHandler : IApiHandler
{
    private static readonly ILogger Logger = Log.ForContext<SetPresenceStatusHandler>();
    private readonly IPresenceService presenceService;

    public SetPresenceStatusHandler(IPresenceService presenceService)
    {
        this.presenceService = presenceService;
    }

    public string MessageType => "get-my-presence";

    public Task HandleAsync(JsonElement payload, IWebMessageService webMessageService)
    {
        try
        {
            // The enum converter reads upper snake case names, so "NO_PRESENCE" becomes
            // PresenceCategory.NoPresence. Because required constructor parameters are respected,
            // a payload lacking "category" raises JsonException instead of defaulting.
            var options = new JsonSerializerOptions
            {
                Converters = { new JsonStringEnumConverter(JsonNamingPolicy.SnakeCaseUpper) },
                PropertyNameCaseInsensitive = true,
                RespectRequiredConstructorParameters = true,
            };
            var presencePayload = JsonSerializer.Deserialize<PresenceStatusPayload>(payload, options);

            // A JSON null payload yields null, which fails this pattern. IsCategoryPresent is true
            // only when the serializer built the object through the category constructor.
            if (presencePayload is { IsCategoryPresent: true })
            {
                Logger.Information("Updating local presence status from web view: {Status}", presencePayload.Category);
                this.presenceService.CurrentStatus = presencePayload.Category;
            }
        }
        catch (JsonException ex)
        {
            // Only JSON errors are caught and logged as warnings, and the presence is left
            // unchanged.
            Logger.Warning(ex, "Failed to deserialize presence status payload: {Payload}", payload.GetRawText());
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// The two constructors let the handler tell "no category given" apart from a category equal to
    /// the enum's default value.
    /// </summary>
    private class PresenceStatusPayload
    {
        public PresenceStatusPayload()
        {
            this.IsCategoryPresent = false;
        }

        [JsonConstructor]
        public PresenceStatusPayload(PresenceCategory category)
        {
            this.Category = category;
            this.IsCategoryPresent = true;
        }

        [JsonPropertyName("category")]
        public PresenceCategory Category { get; set; }

        [JsonIgnore]
        public bool IsCategoryPresent { get; private set; }
    }
}
