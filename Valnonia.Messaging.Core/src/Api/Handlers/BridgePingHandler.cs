using System.Text.Json;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Core.Api.Handlers;

/// <summary>
/// Answers "bridge-ping" with a "bridge-pong" message, so the page knows the native bridge is alive.
/// </summary>
public class BridgePingHandler : IApiHandler
{
    public string MessageType => "bridge-ping";

    public Task HandleAsync(JsonElement payload, IWebMessageService webMessageService)
    {
        webMessageService.PostMessage(new { type = "bridge-pong" });
        return Task.CompletedTask;
    }
}
