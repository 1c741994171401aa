/*
 * Lets callers change the minimum Serilog log level at runtime through a shared
 * LoggingLevelSwitch.
 */
using Serilog.Core;
using Serilog.Events;

namespace Valnonia.Messaging.Interfaces;

public interface ILoggingService
{
    LoggingLevelSwitch LevelSwitch { get; }

    LogEventLevel CurrentLevel { get; }

    void SetLevel(LogEventLevel level);

    void ApplyConfiguredLevel();
}
