/*
 * Sets the badge count from the "count" property of a "set-badge" message. Anything other than a
 * non-negative whole number that fits in a 32-bit integer is ignored without a log entry.
 */
using System.Text.Json;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Core.Api.Handlers;

public class SetBadgeHandler : IApiHandler
{
    private static readonly ILogger Logger = Log.ForContext<SetBadgeHandler>();
    private readonly IBadgeService badgeService;

    public SetBadgeHandler(IBadgeService badgeService)
    {
        this.badgeService = badgeService;
    }

    public string MessageType => "set-badge";

    public Task HandleAsync(JsonElement payload, IWebMessageService webMessageService)
    {
        if (payload.TryGetProperty("count", out var countElement) && countElement.ValueKind == JsonValueKind.Number)
        {
            // For example, 3 sets the count to 3, while -1, 2.5 and the string "5" leave it
            // unchanged.
            if (countElement.TryGetInt32(out var count) && count >= 0)
            {
                Logger.Information("Handling 'setBadge' message with count: {Count}", count);
                this.badgeService.CurrentCount = count;
            }
        }

        return Task.CompletedTask;
    }
}
