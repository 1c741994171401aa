/*
 * Serializes objects to JSON strings and posts them to the page, and runs scripts in it, through
 * the WebView2 control that IWebView2Service holds. Both calls do nothing while that control or
 * its CoreWebView2 is missing.
 */
using System.Text.Json;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Services;

namespace Valnonia.Messaging.Api;

/// <summary>
/// Implementation of <see cref="IWebMessageService"/> that wraps the WebView2 messaging capabilities.
/// </summary>
public class WebMessageService : IWebMessageService
{
    private readonly IWebView2Service webView2Service;

    public WebMessageService(IWebView2Service webView2Service)
    {
        this.webView2Service = webView2Service;
    }

    public void PostMessage(object message)
    {
        // Until initialization sets CoreWebView2, the message is silently dropped, not queued, and
        // no exception is raised.
        if (this.webView2Service.WebView?.CoreWebView2 is not null)
        {
            var json = JsonSerializer.Serialize(message);
            this.webView2Service.WebView.CoreWebView2.PostWebMessageAsString(json);
        }
    }
    /// <summary>
    /// The result string of the script is discarded. The task completes at once when there is no
    /// CoreWebView2 yet.
    /// </summary>
    public async Task ExecuteScriptAsync(string script)
    {
        if (this.webView2Service.WebView?.CoreWebView2 is not null)
        {
            await this.webView2Service.WebView.CoreWebView2.ExecuteScriptAsync(script);
        }
    }
}
