/*
 * Brings a named window to the front when the page sends "bring-to-front": the name comes from the
 * payload's windowName and goes to the bring-to-front service, with the message type as the
 * source.
 */
using System.Text.Json;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Core.Api.Handlers;

/// <summary>
/// Handles "bring-to-front" by bringing the window named by the payload's windowName to the front.
/// </summary>
public class BringToFrontHandler : IApiHandler
{
    private static readonly ILogger Logger = Log.ForContext<BringToFrontHandler>();
    private readonly IBringToFrontService bringToFrontService;

    public BringToFrontHandler(IBringToFrontService bringToFrontService)
    {
        this.bringToFrontService = bringToFrontService;
    }

    public string MessageType => "bring-to-front";

    public Task HandleAsync(JsonElement payload, IWebMessageService webMessageService)
    {
        // Only a present, string-typed, non-empty windowName is passed on; for example {
        // "windowName": 5 } or { "windowName": "" } takes the warning branch and no window moves.
        if (payload.TryGetProperty("windowName", out var nameElement) && nameElement.ValueKind == JsonValueKind.String && !string.IsNullOrEmpty(nameElement.GetString()))
        {
            this.bringToFrontService.BringToFront(nameElement.GetString()!, this.MessageType);
        }
        else
        {
            Logger.Warning("Received 'bring-to-front' without a windowName: {Payload}", payload.GetRawText());
        }

        return Task.CompletedTask;
    }
}
