using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Services;

/// <summary>
/// Creates timers that tick on the UI thread.
/// </summary>
public class DispatcherTimerFactory : IDispatcherTimerFactory
{
    public IDispatcherTimer Create() => new DispatcherTimerAdapter();
}
