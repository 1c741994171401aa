using System.Threading.Tasks;
using Microsoft.Web.WebView2.Wpf;

namespace Valnonia.Messaging.Services;

public interface IWebView2Service
{
    /// <summary>
    /// This is the WPF control; its own CoreWebView2 stays null until initialization finishes.
    /// </summary>
    WebView2? CoreWebView2 { get; }

    void SetWebView(WebView2 webView);

    Task InitializeAsync();
}
