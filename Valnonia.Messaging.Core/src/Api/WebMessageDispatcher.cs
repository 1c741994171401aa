using System.Text.Json;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Core.Api;

/// <summary>
/// Hands each message the page posts, JSON text <c>{ "type": "...", "payload": ... }</c>, to the
/// handler whose MessageType matches the type exactly.
/// </summary>
public class WebMessageDispatcher
{
    private static readonly ILogger Logger = Log.ForContext<WebMessageDispatcher>();
    private static readonly JsonElement EmptyPayload = JsonDocument.Parse("{}").RootElement;
    private readonly Dictionary<string, IApiHandler> handlers = new();

    public WebMessageDispatcher(IEnumerable<IApiHandler> handlers)
    {
        foreach (var handler in handlers)
        {
            // The first handler registered for a type wins; a later one is logged and ignored.
            if (!this.handlers.TryAdd(handler.MessageType, handler))
            {
                Logger.Warning("Ignoring {Handler}: message type {MessageType} already has a handler.", handler.GetType().Name, handler.MessageType);
            }
        }
    }

    /// <summary>
    /// Never throws: a malformed message, an unknown type or a failing handler is logged and
    /// dropped, so later messages are still handled.
    /// </summary>
    public async Task DispatchAsync(string message, IWebMessageService webMessageService)
    {
        try
        {
            // The document stays alive until the handler has finished with the payload.
            using var document = JsonDocument.Parse(message);
            var root = document.RootElement;
            if (root.ValueKind != JsonValueKind.Object || !root.TryGetProperty("type", out var typeElement) || typeElement.ValueKind != JsonValueKind.String)
            {
                Logger.Warning("Dropped a web message without a type: {Message}", message);
                return;
            }

            if (!this.handlers.TryGetValue(typeElement.GetString()!, out var handler))
            {
                Logger.Warning("Dropped a web message of unknown type {MessageType}.", typeElement.GetString());
                return;
            }

            // Handlers read properties from the payload, so a missing or null one becomes {}.
            var payload = root.TryGetProperty("payload", out var element) && element.ValueKind != JsonValueKind.Null ? element : EmptyPayload;
            await handler.HandleAsync(payload, webMessageService);
        }
        catch (JsonException ex)
        {
            Logger.Warning(ex, "Dropped a malformed web message: {Message}", message);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Handling web message failed: {Message}", message);
        }
    }
}
