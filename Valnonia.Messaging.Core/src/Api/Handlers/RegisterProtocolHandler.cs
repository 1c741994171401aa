/*
 * Handles "register-protocol-handler" by telling the protocol handler service that the bridge held
 * by this handler is available; the payload is ignored.
 */
using System.Text.Json;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Core.Api.Handlers;

public class RegisterProtocolHandler : IApiHandler
{
    private static readonly ILogger Logger = Log.ForContext<RegisterProtocolHandler>();
    private readonly IManaSSFBridge bridge;
    private readonly IProtocolHandlerService protocolHandlerService;

    public RegisterProtocolHandler(IManaSSFBridge bridge, IProtocolHandlerService protocolHandlerService)
    {
        this.bridge = bridge;
        this.protocolHandlerService = protocolHandlerService;
    }

    public string MessageType => "register-protocol-handler";

    public Task HandleAsync(JsonElement payload, IWebMessageService webMessageService)
    {
        // Any exception from the notification is logged and swallowed, so the returned task always
        // completes successfully. A repeated message simply repeats the notification.
        try
        {
            this.protocolHandlerService.NotifyBridgeAvailable(this.bridge);
            Logger.Information("notified ProtocolHandlerService that ManaSSFBridge is available.");
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "failed to register WebView for protocol events.");
        }

        return Task.CompletedTask;
    }
}
