/*
 * Window abstraction over state, visibility, size, topmost and an untyped Tag. IWebViewFocusable
 * adds moving focus to a hosted web view, and Activate reports success as a bool.
 */
using Valnonia.Messaging.Core.Enums;

namespace Valnonia.Messaging.Core.Interfaces
{
    public interface IWindow
    {
        WindowState WindowState { get; set; }
        Visibility Visibility { get; set; }
        object Tag { get; set; }
        bool Topmost { get; set; }
        double Width { get; set; }
        double Height { get; set; }
        void Show();
        void Hide();
        bool IsActive { get; }
        bool Activate();
        void Close();
    }

    public interface IWebViewFocusable : IWindow
    {
        void FocusWebView();
    }
}
