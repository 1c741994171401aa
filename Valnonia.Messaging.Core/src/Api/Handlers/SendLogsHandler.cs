/*
 * Accepts a batch of web logs in a "send-logs" message, deserializes it into a WebLogs object and
 * adds it to the troubleshooting service. Deserialization failures are logged together with the
 * raw payload.
 */
using System.Text.Json;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Core.Api.Handlers;

public class SendLogsHandler : IApiHandler
{
    private static readonly ILogger Logger = Log.ForContext<SendLogsHandler>();
    private readonly ITroubleshootingService troubleshootingService;

    public SendLogsHandler(ITroubleshootingService troubleshootingService)
    {
        this.troubleshootingService = troubleshootingService;
    }

    public string MessageType => "send-logs";

    public Task HandleAsync(JsonElement payload, IWebMessageService webMessageService)
    {
        // Only the raw text length is logged here; the full text is logged only when handling
        // fails.
        Logger.Information("SendLogsHandler: Received log payload. Length: {Length}", payload.GetRawText().Length);

        try
        {
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            // Property names match without regard to case. A payload that is JSON null
            // deserializes to null and reaches the warning branch.
            var webLogs = JsonSerializer.Deserialize<ITroubleshootingService.WebLogs>(payload, options);

            if (webLogs != null)
            {
                Logger.Information("SendLogsHandler: Successfully deserialized logs for {LogName}.", webLogs.LogName);
                this.troubleshootingService.AddWebLogs(webLogs);
            }
            else
            {
                Logger.Warning("SendLogsHandler: Deserialized web logs are null.");
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "SendLogsHandler: Failed to deserialize web logs. Raw payload: {Payload}", payload.GetRawText());
        }

        return Task.CompletedTask;
    }
}
