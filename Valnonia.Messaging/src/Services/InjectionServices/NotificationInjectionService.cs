/*
 * Fills a service collection with notification, screen, window and message-handling services,
 * nearly all as singletons. Two manager services are each registered once as a concrete type and
 * then exposed under their interface and as an IApiHandler, so every role shares one instance. The
 * remaining handlers are added as further IApiHandler entries, which the container returns
 * together when the whole set is requested. Configure only adds registrations and must run before
 * the provider is built.
 */
using Microsoft.Extensions.DependencyInjection;
using Valnonia.Messaging.Core.Api.Handlers;
using Valnonia.Messaging.Core.Application.Notifications;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Services.Notification;
using Valnonia.Messaging.Services.Text;
using Valnonia.Messaging.UI;
using Valnonia.Messaging.UI.Notifications;

namespace Valnonia.Messaging.Services.InjectionServices;

public static class NotificationInjectionService
{
    public static void Configure(IServiceCollection services)
    {
        services.AddSingleton<INativeToastService, NativeToastService>();
        services.AddSingleton<IScreenService, ScreenService>();

        // Registering the concrete type first and forwarding the other roles through factories
        // keeps a single toast manager; mapping each interface straight to the class would give
        // each role its own instance.
        services.AddSingleton<ToastNotificationsManagerService>();
        services.AddSingleton<IToastNotificationsManagerService>(sp =>
            sp.GetRequiredService<ToastNotificationsManagerService>());
        services.AddSingleton<IApiHandler>(sp => sp.GetRequiredService<ToastNotificationsManagerService>());

        // Same forwarding pattern as the toast manager, so the call manager's state is shared
        // between its interface and its handler role.
        services.AddSingleton<CallNotificationsManagerService>();
        services.AddSingleton<ICallNotificationsManagerService>(sp =>
            sp.GetRequiredService<CallNotificationsManagerService>());
        services.AddSingleton<IApiHandler>(sp => sp.GetRequiredService<CallNotificationsManagerService>());

        services.AddSingleton<ITextSanitizerService, TextSanitizerService>();
        services.AddSingleton<INotificationPositionService, NotificationPositionService>();
        services.AddSingleton<ICustomToastWindowFactory, CustomToastWindowFactory>();
        services.AddSingleton<ICustomCallWindowFactory, CustomCallWindowFactory>();

        services.AddSingleton<IWindowZOrderApi, WindowZOrderApi>();
        services.AddSingleton<INotificationTopmostService, NotificationTopmostService>();
        services.AddSingleton<INotificationDisplayManager, NotificationDisplayManager>();
        services.AddSingleton<ICustomToastNotificationManager, CustomToastNotificationManager>();
        services.AddSingleton<ICustomCallNotificationManager, CustomCallNotificationManager>();

        // Each entry adds to the IApiHandler set rather than replacing it; resolving
        // IEnumerable<IApiHandler> yields all of them in registration order, while resolving a
        // single IApiHandler returns only the last one added.
        services.AddSingleton<IApiHandler, ActivateHandler>();
        services.AddSingleton<IApiHandler, BridgePingHandler>();
        services.AddSingleton<IApiHandler, BringToFrontHandler>();
        services.AddSingleton<IApiHandler, ClientReadyHandler>();
        services.AddSingleton<IApiHandler, CloseAllWindowsHandler>();
        services.AddSingleton<IApiHandler, CloseNotificationHandler>();
        services.AddSingleton<IApiHandler, RegisterLogRetrieverHandler>();
        services.AddSingleton<IApiHandler, RegisterProtocolHandler>();
        services.AddSingleton<IApiHandler, RegisterAnalyticsHandler>();
        services.AddSingleton<IApiHandler, RegisterPhoneNumberServicesHandler>();
        services.AddSingleton<IApiHandler, UnregisterPhoneNumberServicesHandler>();
        services.AddSingleton<IApiHandler, ScreenSnippetHandler>();
        services.AddSingleton<IApiHandler, SendLogsHandler>();
        services.AddSingleton<IApiHandler, SetBadgeHandler>();
        services.AddSingleton<IApiHandler, SetLocaleHandler>();
        services.AddSingleton<IApiHandler, SetMiniViewEnabledHandler>();
        services.AddSingleton<IApiHandler, SetMiniViewFeatureEnabledHandler>();
        services.AddSingleton<IApiHandler, SetPresenceStatusHandler>();
        services.AddSingleton<IApiHandler, SetUserActivityThresholdHandler>();
        services.AddSingleton<IApiHandler, ShowToastBatchHandler>();
        services.AddSingleton<IApiHandler, UpdateScreenSettingsHandler>();
        services.AddSingleton<IApiHandler, GetScreenSettingsHandler>();
        // Transient, unlike the rest, so each resolution creates a new toast window.
        services.AddTransient<ICustomToastWindow, CustomToastWindow>();
        // Registered only under its concrete type, so it must be requested as WebMessageDispatcher
        // itself.
        services.AddSingleton<Valnonia.Messaging.Core.Api.WebMessageDispatcher>();
    }
}
