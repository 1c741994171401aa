/*
 * Registers the bridge as one shared IManaSSFBridge singleton in a service collection; Configure
 * must run before the container is built to take effect.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Valnonia.Messaging.Api;
using Valnonia.Messaging.Core.Interfaces;
namespace Valnonia.Messaging.Services.InjectionServices;

public static class ManaSSFBridgeInjectionService
{
    public static IServiceProvider? ServiceProvider { get; private set; }

    public static void Configure(IServiceCollection services)
    {
        services.AddSingleton<IManaSSFBridge, ManaSSFBridge>();
    }
}
