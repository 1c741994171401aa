/*
 * Sets the idle threshold in milliseconds from the "idleThreshold" property of a
 * "register-activity-detection" message and starts activity detection with it.
 */
using System.Text.Json;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Core.Api.Handlers;

public class SetUserActivityThresholdHandler : IApiHandler
{
    private static readonly ILogger Logger = Log.ForContext<SetUserActivityThresholdHandler>();
    private readonly IUserActivityService userActivityService;

    public SetUserActivityThresholdHandler(IUserActivityService userActivityService)
    {
        this.userActivityService = userActivityService;
    }

    public string MessageType => "register-activity-detection";

    public Task HandleAsync(JsonElement payload, IWebMessageService webMessageService)
    {
        // The value must be a whole number that fits in a 32-bit integer. For example, 300000
        // starts detection with 300000 ms, while 1.5 or a missing property leaves the service
        // untouched.
        if (payload.TryGetProperty("idleThreshold", out var thresholdElement) &&
            thresholdElement.TryGetInt32(out var milliseconds))
        {
            Logger.Information("Received command to set idle threshold to {Threshold}ms.", milliseconds);
            this.userActivityService.SetThresholdAndStart(milliseconds);
        }

        return Task.CompletedTask;
    }
}
