/*
 * Starts the screen snippet tool when the web UI sends "open-screen-snippet", passing along
 * whether the tool should hide on capture.
 */
using System.Text.Json;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Core.Api.Handlers;

public class ScreenSnippetHandler : IApiHandler
{
    private static readonly ILogger Logger = Log.ForContext<ScreenSnippetHandler>();
    private readonly IScreenSnippetService screenSnippetService;

    public string MessageType => "open-screen-snippet";

    public ScreenSnippetHandler(IScreenSnippetService screenSnippetService)
    {
        this.screenSnippetService = screenSnippetService;
    }

    public Task HandleAsync(JsonElement payload, IWebMessageService webMessageService)
    {
        Logger.Information("Screen snippet tool requested from web UI.");

        // Only a literal JSON true enables hiding; a missing property, false, the string "true" or
        // the number 1 all give false.
        var hideOnCapture = payload.TryGetProperty("hideOnCapture", out var hideOnCaptureElement)
                            && hideOnCaptureElement.ValueKind == JsonValueKind.True;

        // The service's task is returned directly, so the caller awaits the snippet operation and
        // receives any exception it raises.
        return this.screenSnippetService.DoScreenSnippetAsync(hideOnCapture);
    }
}
