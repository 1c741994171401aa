/*
 * Holds a non-negative badge count in memory and raises BadgeChanged with the new count whenever
 * it changes.
 */
using Valnonia.Messaging.Core.Interfaces;
using Serilog;

namespace Valnonia.Messaging.Core.Services;

public class BadgeService : IBadgeService
{
    private static readonly ILogger Logger = Log.ForContext<BadgeService>();

    private int currentCount = 0;

    public event Action<int>? BadgeChanged;

    public int CurrentCount
    {
        get => currentCount;
        set
        {
            // Negative values are logged and dropped, so the count and listeners keep the last
            // valid value. Assigning the current count again raises nothing.
            if (value < 0)
            {
                Logger.Warning("Attempted to set a negative badge count ({Value}). The value was ignored.", value);
                return;
            }

            if (currentCount != value)
            {
                currentCount = value;
                Logger.Information("Badge count changed to: {Count}", value);
                BadgeChanged?.Invoke(value);
            }
        }
    }
}
