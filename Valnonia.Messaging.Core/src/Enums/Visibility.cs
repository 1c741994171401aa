namespace Valnonia.Messaging.Core.Enums
{
    /// <summary>
    /// Values match System.Windows.Visibility, since windows cast between the two.
    /// </summary>
    public enum Visibility
    {
        Visible = 0,
        Hidden = 1,
        Collapsed = 2
    }
}
