using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Core.Services;

/// <summary>
/// Creates <see cref="SystemTimerDispatcherTimer"/> instances.
/// </summary>
public sealed class SystemTimerDispatcherTimerFactory : IDispatcherTimerFactory
{
    /// <inheritdoc />
    public IDispatcherTimer Create() => new SystemTimerDispatcherTimer();
}
