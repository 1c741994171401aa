/*
 * Marks the web client as ready when a "client-ready" message arrives. It first records a Login
 * session event with the analytics service and then sets the shared ready flag on the receiver.
 */
using System.Text.Json;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Core.Api.Handlers;

public class ClientReadyHandler : IApiHandler
{
    private static readonly ILogger Logger = Log.ForContext<ClientReadyHandler>();
    private readonly IClientReadyReceiver clientReadyReceiver;
    private readonly IAnalyticsService analyticsService;

    public ClientReadyHandler(IClientReadyReceiver clientReadyReceiver, IAnalyticsService analyticsService)
    {
        this.clientReadyReceiver = clientReadyReceiver;
        this.analyticsService = analyticsService;
    }

    public string MessageType => "client-ready";

    public Task HandleAsync(JsonElement payload, IWebMessageService webMessageService)
    {
        Logger.Information("Client is now ready. Enabling presence status updates.");

        // A failure in analytics tracking is logged and swallowed, so it can never stop the ready
        // flag below from being set.
        try
        {
            this.analyticsService.TrackSessionEvent("Login");
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed to track Login session event.");
        }

        this.clientReadyReceiver.IsClientReady = true;
        return Task.CompletedTask;
    }
}
