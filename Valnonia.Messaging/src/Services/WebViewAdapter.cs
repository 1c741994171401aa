using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Web.WebView2.Wpf;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Services;

/// <summary>
/// Menu, shortcut and network-retry actions over a WebView2 control. The control may not be
/// initialized yet when this is created, so every action checks its CoreWebView2 and does nothing
/// until it exists.
/// </summary>
public class WebViewAdapter : IMenuActionWebView
{
    private static readonly ILogger Logger = Log.ForContext<WebViewAdapter>();
    private const double ZoomStep = 0.1;
    private const double MinZoom = 0.25;
    private const double MaxZoom = 5.0;
    private readonly WebView2 webView;

    public WebViewAdapter(WebView2 webView)
    {
        this.webView = webView;
    }

    public void Undo() => this.ExecCommand("undo");

    public void Redo() => this.ExecCommand("redo");

    public void Cut() => this.ExecCommand("cut");

    public void Copy() => this.ExecCommand("copy");

    /// <summary>
    /// The page may not read the clipboard through script, so a Ctrl+V key press is sent to the
    /// focused web view instead; this keeps images and formatting.
    /// </summary>
    public void Paste()
    {
        if (this.webView.CoreWebView2 is null) return;
        this.webView.Focus();
        System.Windows.Forms.SendKeys.SendWait("^v");
    }

    public void SelectAll() => this.ExecCommand("selectAll");

    /// <summary>
    /// Inserts the clipboard's text at the caret, dropping any formatting.
    /// </summary>
    public void PasteAsPlainText()
    {
        if (this.webView.CoreWebView2 is null || !Clipboard.ContainsText()) return;
        _ = this.ExecuteScriptAsync($"document.execCommand('insertText', false, {JsonSerializer.Serialize(Clipboard.GetText())})");
    }

    public async Task ExecuteScriptAsync(string script)
    {
        if (this.webView.CoreWebView2 is null) return;
        try
        {
            await this.webView.CoreWebView2.ExecuteScriptAsync(script);
        }
        catch (Exception ex)
        {
            Logger.Warning(ex, "Failed to execute script in the web view.");
        }
    }

    public void ZoomIn() => this.SetZoom(this.webView.ZoomFactor + ZoomStep);

    public void ZoomOut() => this.SetZoom(this.webView.ZoomFactor - ZoomStep);

    public void ResetZoom() => this.SetZoom(1.0);

    public void OpenDevToolsWindow() => this.webView.CoreWebView2?.OpenDevToolsWindow();

    public void OpenDefaultDownloadDialog() => this.webView.CoreWebView2?.OpenDefaultDownloadDialog();

    public void Navigate(string url)
    {
        if (this.webView.CoreWebView2 is null)
        {
            Logger.Warning("Navigation to {Url} skipped: the web view is not initialized.", url);
            return;
        }
        try
        {
            this.webView.CoreWebView2.Navigate(url);
        }
        catch (ArgumentException ex)
        {
            // A pod URL without a scheme is rejected by the web view; it is logged, not fatal.
            Logger.Error(ex, "Navigation to {Url} failed: the URL is not valid.", url);
        }
    }

    private void ExecCommand(string command) => _ = this.ExecuteScriptAsync($"document.execCommand('{command}')");

    private void SetZoom(double zoomFactor)
    {
        if (this.webView.CoreWebView2 is null) return;
        this.webView.ZoomFactor = Math.Round(Math.Clamp(zoomFactor, MinZoom, MaxZoom), 2);
    }
}
