/*
 * Handles "register-analytics-handler" by passing the analytics service the same web message
 * service that delivered this message. Failures are logged and swallowed.
 */
using System.Text.Json;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Core.Api.Handlers;

public class RegisterAnalyticsHandler : IApiHandler
{
    private static readonly ILogger Logger = Log.ForContext<RegisterAnalyticsHandler>();
    private readonly IAnalyticsService analyticsService;

    public RegisterAnalyticsHandler(IAnalyticsService analyticsService)
    {
        this.analyticsService = analyticsService;
    }

    public string MessageType => "register-analytics-handler";

    public Task HandleAsync(JsonElement payload, IWebMessageService webMessageService)
    {
        Logger.Information("Received request to register analytics handler.");
        // The payload is not read; every request repeats the registration with whichever web
        // message service comes with it.
        try
        {
            this.analyticsService.RegisterAnalyticsHandler(webMessageService);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed to register analytics handler.");
        }

        return Task.CompletedTask;
    }
}
