using System.Threading.Tasks;
using Microsoft.Web.WebView2.Wpf;

namespace Valnonia.Messaging.Services;

public interface IWebView2Service
{
    /// <summary>
    /// The WPF control; its CoreWebView2 stays null until initialization finishes.
    /// </summary>
    WebView2? WebView { get; }

    void SetWebView(WebView2 webView);

    Task InitializeAsync();
}
