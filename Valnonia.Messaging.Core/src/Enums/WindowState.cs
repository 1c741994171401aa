namespace Valnonia.Messaging.Core.Enums
{
    /// <summary>
    /// Values match System.Windows.WindowState, since windows cast between the two.
    /// </summary>
    public enum WindowState
    {
        Normal = 0,
        Minimized = 1,
        Maximized = 2
    }
}
