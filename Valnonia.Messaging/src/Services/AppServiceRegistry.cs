using System;
using System.Collections.Concurrent;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Services;

/// <summary>
/// Holds live service instances by their concrete type, for entry points that are not built by
/// the container, such as the script bridge.
/// </summary>
public class AppServiceRegistry : IAppServiceRegistry
{
    private readonly ConcurrentDictionary<Type, object> services = new();

    public void RegisterService<T>(T service) where T : class
    {
        this.services[typeof(T)] = service;
    }

    /// <summary>
    /// Throws when no instance of T has been registered.
    /// </summary>
    public T GetService<T>() where T : class
    {
        if (this.services.TryGetValue(typeof(T), out var service))
        {
            return (T)service;
        }

        throw new InvalidOperationException($"Service {typeof(T).Name} is not registered.");
    }
}
