using Microsoft.Extensions.DependencyInjection;
using Valnonia.Messaging.Core.Application.DTOs.Notification;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.UI.Notifications;

/// <summary>
/// Builds one toast window per toast. The window comes from the container (registered transient),
/// which gives it the same display manager singleton the caller passes.
/// </summary>
public class CustomToastWindowFactory : ICustomToastWindowFactory
{
    private readonly IServiceProvider serviceProvider;

    public CustomToastWindowFactory(IServiceProvider serviceProvider)
    {
        this.serviceProvider = serviceProvider;
    }

    public ICustomToastWindow Create(IToastNotificationViewModel toast, INotificationDisplayManager displayManager)
    {
        var window = this.serviceProvider.GetRequiredService<ICustomToastWindow>();
        window.UpdateContent(toast);
        return window;
    }
}
