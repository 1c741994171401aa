/*
 * Answers the page's "activate" message by asking the bring-to-front service for the window named
 * "main", with the message type as the source; the payload and the message service are not used,
 * and the handler returns a completed task.
 */
using System.Text.Json;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Core.Api.Handlers;

/// <summary>
/// Handles "activate" by bringing the main window to the front.
/// </summary>
public class ActivateHandler : IApiHandler
{
    private static readonly ILogger Logger = Log.ForContext<ActivateHandler>();
    private readonly IBringToFrontService bringToFrontService;

    public ActivateHandler(IBringToFrontService bringToFrontService)
    {
        this.bringToFrontService = bringToFrontService;
    }

    public string MessageType => "activate";

    public Task HandleAsync(JsonElement payload, IWebMessageService webMessageService)
    {
        Logger.Information("Handling 'activate' message.");
        this.bringToFrontService.BringToFront("main", this.MessageType);
        return Task.CompletedTask;
    }
}
