using System;
using System.IO;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Core.Services;
using Valnonia.Messaging.Interfaces;

namespace Valnonia.Messaging.Services;

/// <summary>
/// Configures the global Serilog logger to write daily rolling files in the logs folder, with a
/// level that can be changed while the app runs.
/// </summary>
public sealed class LoggingService : ILoggingService
{
    private static readonly ILogger Logger = Log.ForContext<LoggingService>();

    private readonly Func<IAppSettingsService?> appSettingsAccessor;

    /// <summary>
    /// The settings are read through an accessor because the logger is created before the
    /// settings service, so that settings loading is itself logged.
    /// </summary>
    public LoggingService(Func<IAppSettingsService?> appSettingsAccessor)
    {
        this.appSettingsAccessor = appSettingsAccessor;

        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.ControlledBy(this.LevelSwitch)
            // Shared so the troubleshooting export can copy the file that is still being written.
            .WriteTo.File(
                Path.Combine(AppConstants.Files.Logs, "log-.txt"),
                rollingInterval: RollingInterval.Day,
                shared: true)
            .CreateLogger();
    }

    public LoggingLevelSwitch LevelSwitch { get; } = new(LogEventLevel.Verbose);

    public LogEventLevel CurrentLevel => this.LevelSwitch.MinimumLevel;

    public void SetLevel(LogEventLevel level)
    {
        this.LevelSwitch.MinimumLevel = level;
        Logger.Information("Logging level set to {Level}.", level);
    }

    public void ApplyConfiguredLevel()
    {
        // LoggingLevel is already normalised to one of the LogEventLevel names.
        var configured = this.appSettingsAccessor()?.LoggingLevel;
        if (Enum.TryParse<LogEventLevel>(configured, ignoreCase: true, out var level))
        {
            this.SetLevel(level);
        }
        else
        {
            Logger.Warning("Unknown logging level {Level}; keeping {Current}.", configured, this.CurrentLevel);
        }
    }
}
