/*
 * Pairs each toast event with a Trigger method that takes the same arguments: a toast id plus
 * either the reply text or the clicked toast's view model.
 */
using Valnonia.Messaging.Core.Application.DTOs.Notification;

namespace Valnonia.Messaging.Core.Interfaces
{
    public interface IToastNotificationsManagerService : IApiHandler
    {
        event System.Action<int, string> OnToastReplied;

        event System.Action<int, IToastNotificationViewModel> OnClickAction;

        void TriggerToastReplied(int id, string replyText);

        void TriggerToastClicked(int id, IToastNotificationViewModel toast);
    }
}
