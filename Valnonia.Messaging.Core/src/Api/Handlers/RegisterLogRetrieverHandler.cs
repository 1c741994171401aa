/*
 * Registers a web log retriever under the name given in the payload's "logName" property; a
 * message without that property does nothing.
 */
using System.Text.Json;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Core.Api.Handlers;

public class RegisterLogRetrieverHandler : IApiHandler
{
    private static readonly ILogger Logger = Log.ForContext<RegisterLogRetrieverHandler>();
    private readonly ITroubleshootingService troubleshootingService;

    public RegisterLogRetrieverHandler(ITroubleshootingService troubleshootingService)
    {
        this.troubleshootingService = troubleshootingService;
    }

    public string MessageType => "register-log-retriever";

    public Task HandleAsync(JsonElement payload, IWebMessageService webMessageService)
    {
        if (payload.TryGetProperty("logName", out var logNameElement))
        {
            // GetString returns null for a JSON null value, so a null name is passed on to the
            // troubleshooting service as it is.
            var logName = logNameElement.GetString();
            Logger.Information("Registering web log retriever with name: {LogName}", logName);
            this.troubleshootingService.RegisterWebLogRetriever(logName);
        }

        return Task.CompletedTask;
    }
}
