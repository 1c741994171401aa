namespace Valnonia.Messaging.Core.Interfaces
{
    /// <summary>
    /// A notification window that the display manager stacks, moves and times.
    /// </summary>
    public interface IAnimatableNotification : IWindow
    {
        event EventHandler? Closed;
        event EventHandler? SizeChanged;
        string ToastId { get; }
        int? DisplayTime { get; }
        double ActualHeight { get; }
        new double Width { get; }
        double Left { get; set; }
        double Top { get; set; }
        void AnimateTo(double newTop);
        new void Show();
        new void Activate();
        new void Close();
        void PauseTimer();
        void ResumeTimer(bool reset);
    }

    public interface ICustomCallWindow : IAnimatableNotification
    {
        void UpdateFromViewModel(Application.DTOs.Notification.ICallNotificationViewModel viewModel);
    }

    public interface ICustomToastWindow : IAnimatableNotification
    {
        /// <summary>
        /// The toast shown, so a later toast with the same tag can replace its content.
        /// </summary>
        Application.DTOs.Notification.IToastNotificationViewModel Toast { get; }

        void UpdateContent(Application.DTOs.Notification.IToastNotificationViewModel toast);
    }
}
