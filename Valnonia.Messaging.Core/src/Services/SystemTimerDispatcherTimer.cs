using System;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Core.Services;

/// <summary>
/// Provides a dispatcher timer that raises its tick callbacks by using the
/// system timer. The timer instances created by this
/// factory will call back on a worker thread; callers are responsible for marshaling back to the
/// UI thread if required.
/// </summary>
public sealed class SystemTimerDispatcherTimer : IDispatcherTimer, IDisposable
{
    private readonly System.Timers.Timer timer;

    /// <summary>
    /// Initializes a new instance of the <see cref="SystemTimerDispatcherTimer"/> class.
    /// </summary>
    public SystemTimerDispatcherTimer()
    {
        timer = new System.Timers.Timer
        {
            AutoReset = true,
        };

        timer.Elapsed += OnElapsed;
    }

    /// <inheritdoc />
    public event EventHandler? Tick;

    /// <inheritdoc />
    public double Interval
    {
        get => timer.Interval;
        // Interval is in milliseconds and must be positive, or the underlying timer throws.
        set => timer.Interval = value;
    }

    /// <inheritdoc />
    public void Start() => timer.Start();

    /// <inheritdoc />
    public void Stop() => timer.Stop();

    /// <inheritdoc />
    public void Dispose()
    {
        timer.Elapsed -= OnElapsed;
        timer.Dispose();
    }

    private void OnElapsed(object? sender, System.Timers.ElapsedEventArgs e) =>
        Tick?.Invoke(sender, e);
}
