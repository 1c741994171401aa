using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Serilog;

namespace Valnonia.Messaging.Services;

/// <summary>
/// Holds the main window's WebView2 control, through which the bridge and the message service
/// reach the page, and starts it on the shared environment.
/// </summary>
public class WebView2Service : IWebView2Service
{
    private static readonly ILogger Logger = Log.ForContext<WebView2Service>();
    private readonly CoreWebView2Environment environment;

    public WebView2Service(CoreWebView2Environment environment)
    {
        this.environment = environment;
    }

    public WebView2? WebView { get; private set; }

    public void SetWebView(WebView2 webView)
    {
        this.WebView = webView;
    }

    /// <summary>
    /// Throws when no web view was set or the runtime cannot start; the caller reports it.
    /// </summary>
    public async Task InitializeAsync()
    {
        if (this.WebView is null)
        {
            throw new InvalidOperationException("SetWebView must be called before InitializeAsync.");
        }

        await this.WebView.EnsureCoreWebView2Async(this.environment);
        Logger.Information("WebView2 initialized.");
    }
}
