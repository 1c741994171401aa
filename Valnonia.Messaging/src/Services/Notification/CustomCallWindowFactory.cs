using Valnonia.Messaging.Core.Application.DTOs.Notification;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.UI;

namespace Valnonia.Messaging.Services.Notification;

/// <summary>
/// Builds the incoming-call popup for a call notification.
/// </summary>
public class CustomCallWindowFactory : ICustomCallWindowFactory
{
    public ICustomCallWindow Create(ICallNotificationViewModel viewModel, INotificationDisplayManager displayManager)
    {
        return new CustomCallWindow(viewModel, displayManager);
    }
}
