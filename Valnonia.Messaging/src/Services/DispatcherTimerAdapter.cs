using System;
using System.Windows;
using System.Windows.Threading;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Services;

/// <summary>
/// IDispatcherTimer over a WPF DispatcherTimer bound to the application's dispatcher, so it ticks
/// on the UI thread whichever thread created it.
/// </summary>
public class DispatcherTimerAdapter : IDispatcherTimer
{
    private readonly DispatcherTimer timer = new(DispatcherPriority.Normal, Application.Current.Dispatcher);

    public event EventHandler? Tick
    {
        add => this.timer.Tick += value;
        remove => this.timer.Tick -= value;
    }

    public double Interval
    {
        get => this.timer.Interval.TotalMilliseconds;
        set => this.timer.Interval = TimeSpan.FromMilliseconds(value);
    }

    public void Start() => this.timer.Start();

    public void Stop() => this.timer.Stop();
}
