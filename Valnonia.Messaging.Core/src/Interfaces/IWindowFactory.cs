/*
 * Creates main and popout windows, shows the configuration and about windows, and defines message
 * box and notification corner enums that do not depend on a UI framework.
 */
namespace Valnonia.Messaging.Core.Interfaces
{
    public interface IWindowFactory
    {
        IWindow CreateMainWindow();
        IWindow CreatePopoutWindow(string name, string url);
        (bool? podUpdated, string podUrl) ShowConfigurationWindow(string defaultPodUrl);
        /// <summary>
        /// Unlike the tuple-returning overload, this one takes no default pod URL and returns no
        /// result.
        /// </summary>
        void ShowConfigurationWindow();
        void ShowAboutWindow();
    }

    public enum NotificationCorner
    {
        TopRight,
        TopLeft,
        BottomRight,
        BottomLeft
    }

    public enum MessageBoxButton
    {
        Ok,
        OkCancel,
        YesNo,
        YesNoCancel
    }

    public enum MessageBoxResult
    {
        /// <summary>
        /// None is 0, so it is the value of a default MessageBoxResult.
        /// </summary>
        None,
        Ok,
        Cancel,
        Yes,
        No
    }

    public enum MessageBoxIcon
    {
        None,
        Error,
        Warning,
        Information,
        Question
    }
}
