using Valnonia.Messaging.Core.Application.DTOs.Notification;

namespace Valnonia.Messaging.Core.Interfaces
{
    /// <summary>
    /// Places, stacks and times the custom notification windows.
    /// </summary>
    public interface INotificationDisplayManager
    {
        event EventHandler? ScreenSettingsChanged;
        void Show(IAnimatableNotification notification);
        bool TryUpdateExistingToast(IToastNotificationViewModel toast);
        void CloseToast(string id);
        void CloseAllToasts();
        void PauseTimer(IAnimatableNotification notification);
        void ResumeTimer(IAnimatableNotification notification, bool reset);
    }

    public interface INotificationPositionService
    {
        /// <summary>
        /// The work area of the display the notifications are set to appear on.
        /// </summary>
        Application.DTOs.Common.Rect GetWorkArea();

        /// <summary>
        /// The Top of the next notification window stacked in the configured corner of the work area.
        /// </summary>
        double GetTop(Application.DTOs.Common.Rect workArea, double stackedHeight, double height);

        double GetLeft(Application.DTOs.Common.Rect workArea, double width);
    }

    public interface ICustomToastNotificationManager
    {
        void ShowToast(IToastNotificationViewModel toast);
    }

    public interface ICustomCallNotificationManager
    {
        void ShowToast(ICallNotificationViewModel viewModel);
        void CloseToast();
    }

    public interface ICustomToastWindowFactory
    {
        ICustomToastWindow Create(IToastNotificationViewModel toast, INotificationDisplayManager displayManager);
    }

    public interface ICustomCallWindowFactory
    {
        ICustomCallWindow Create(ICallNotificationViewModel viewModel, INotificationDisplayManager displayManager);
    }

    public interface INativeToastService
    {
        void ShowToast(IToastNotificationViewModel toast);
    }

    public interface ICallNotificationsManagerService : IApiHandler
    {
    }
}
