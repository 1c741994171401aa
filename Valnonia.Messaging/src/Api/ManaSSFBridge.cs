using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Web.WebView2.Core;
using Serilog;
using Valnonia.Messaging.Core.Application.DTOs.Notification;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Core.Services;
using Valnonia.Messaging.Services;
using Valnonia.Messaging.Services.Notification;

namespace Valnonia.Messaging.Api;

[ComVisible(true)]
[ClassInterface(ClassInterfaceType.AutoDual)]
public class ManaSSFBridge : IManaSSFBridge, IClientReadyState, IClientReadyReceiver
{
    private static readonly Serilog.ILogger Logger = Log.ForContext<ManaSSFBridge>();
    private readonly IWebView2Service webView2Service;
    private readonly IDispatcherService dispatcher;
    private readonly IAppServiceRegistry registry;
    private readonly IProtocolHandlerService protocolHandlerService;
    private readonly IWebMessageService webMessageService;
    private readonly INotificationDisplayManager notificationDisplayManager;

    public event EventHandler<bool>? ClientReadyChanged;

    private bool _isClientReady = false;
    public bool IsClientReady
    {
        get => this._isClientReady;
        set
        {
            if (this._isClientReady != value)
            {
                this._isClientReady = value;
                this.ClientReadyChanged?.Invoke(this, value);
                Logger.Information("Client ready state set to: {IsReady}", value);
            }
        }
    }

    private bool _isInitialLoadComplete = false;
    public bool IsInitialLoadComplete
    {
        get => this._isInitialLoadComplete;
        set
        {
            if (this._isInitialLoadComplete != value)
            {
                this._isInitialLoadComplete = value;
                Logger.Information("Initial load complete state changed to: {IsInitialLoadComplete}", value);
            }
        }
    }

    public ManaSSFBridge(
        IWebView2Service webView2Service,
        IDispatcherService dispatcher,
        IAppServiceRegistry registry,
        IProtocolHandlerService protocolHandlerService,
        IWebMessageService webMessageService,
        INotificationDisplayManager notificationDisplayManager
    )
    {
        this.webView2Service = webView2Service;
        this.dispatcher = dispatcher;
        this.registry = registry;
        this.protocolHandlerService = protocolHandlerService;
        this.webMessageService = webMessageService;
        this.notificationDisplayManager = notificationDisplayManager;

        this.notificationDisplayManager.ScreenSettingsChanged += (s, e) => this.SendScreenSettings();
    }

    private Microsoft.Web.WebView2.Wpf.WebView2? WebView2 => webView2Service?.WebView;

    public void StartActivity(int threshold)
    {
        try
        {
            this.registry.GetService<UserActivityService>().SetThresholdAndStart(threshold);
            Logger.Information("Activity monitoring started with threshold: {Threshold}ms.", threshold);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Error starting activity service.");
        }
    }

    public async Task SendActivity(uint idleTimeInMs)
    {
        if (this.WebView2 is null) return;

        string script =
            $"if (window.manaSSF && window.manaSSF.callbacks && window.manaSSF.callbacks['activityDetectionCallback']) {{ window.manaSSF.callbacks['activityDetectionCallback']({idleTimeInMs}); }}";
        try
        {
            await this.WebView2.ExecuteScriptAsync(script);
        }
        catch (Exception ex)
        {
            Logger.Warning(ex, "Failed to execute activity script.");
        }
    }

    public async Task SendPresenceStatus(string status)
    {
        if (this.WebView2 is null) return;

        await this.dispatcher.InvokeAsync(async () =>
        {
            string script =
                $"if (window.manaSSF && window.manaSSF.callbacks && window.manaSSF.callbacks['presenceChangeCallback']) {{ window.manaSSF.callbacks['presenceChangeCallback'](" + JsonSerializer.Serialize(status) + "); }";
            try
            {
                await this.WebView2!.ExecuteScriptAsync(script);
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, "Failed to execute presence script.");
            }
        });
    }

    public async Task SendScreenSnippet(string screenSnippet)
    {
        if (this.WebView2 is null) return;

        await this.dispatcher.InvokeAsync(async () =>
        {
            string script =
                $"if (window.manaSSF && window.manaSSF.callbacks && window.manaSSF.callbacks['screenSnippetCallback']) {{ window.manaSSF.callbacks['screenSnippetCallback']({{ data: " + JsonSerializer.Serialize(screenSnippet) + " }); }";
            try
            {
                await this.WebView2!.ExecuteScriptAsync(script);
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, "Failed to execute snippet script.");
            }
        });
    }

    public async Task SendToastClick(int? toastId, IToastNotificationViewModel toastData)
    {
        try
        {
            if (this.WebView2 is null || toastData is null) return;

            var node = toastData.Data != null ? JsonSerializer.SerializeToNode(toastData.Data) : new JsonObject();
            node["id"] = toastId;

            await this.dispatcher.InvokeAsync(async () =>
            {
                string script =
                        $"if (window.manaSSF && window.manaSSF.notificationCallbacks && window.manaSSF.notificationCallbacks[{toastId}]) {{ window.manaSSF.notificationCallbacks[{toastId}]('{"notification-clicked"}', {JsonSerializer.Serialize(node)}); }}";
                try
                {
                    await this.WebView2!.ExecuteScriptAsync(script);
                }
                catch (Exception ex)
                {
                    Logger.Warning(ex, "Failed to execute toast click script.");
                }
            });
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed in SendToastClick for ID {Id}", toastId);
        }
    }

    public async Task SendCallNotificationCallback(int toastId, string action, ICallNotificationViewModel toastData)
    {
        try
        {
            if (this.WebView2 is null) return;

            var node = toastData != null ? JsonSerializer.SerializeToNode(toastData) : new JsonObject();
            node["id"] = toastId;

            await this.dispatcher.InvokeAsync(async () =>
            {
                string script =
                        $"if (window.manaSSF && window.manaSSF.notificationCallbacks && window.manaSSF.notificationCallbacks[{toastId}]) {{ window.manaSSF.notificationCallbacks[{toastId}]({JsonSerializer.Serialize(action)}, {JsonSerializer.Serialize(node)}); }}";
                try
                {
                    await this.WebView2!.ExecuteScriptAsync(script);
                }
                catch (Exception ex)
                {
                    Logger.Warning(ex, "Failed to execute call notification script.");
                }
            });
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed in SendCallNotificationCallback for ID {Id}", toastId);
        }
    }

    public void SetBadgeCount(int badgeCount)
    {
        dispatcher.Invoke(() =>
        {
            try
            {
                this.registry.GetService<BadgeService>().CurrentCount = badgeCount;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error setting badge count.");
            }
        });
    }

    public async Task SendBoundChanges(int x, int y, uint width, uint height, string windowName)
    {
        if (this.WebView2 is null) return;

        string script =
            $"if (window.manaSSF && window.manaSSF.callbacks && window.manaSSF.callbacks['boundsChangeCallback']) {{ window.manaSSF.callbacks['boundsChangeCallback']({{ x: {x}, y: {y}, width: {width}, height: {height}, windowName: {JsonSerializer.Serialize(windowName)} }}); }}";
        try
        {
            await this.WebView2.ExecuteScriptAsync(script);
        }
        catch (Exception ex)
        {
            Logger.Warning(ex, "Failed to execute bounds script.");
        }
    }

    public async Task ReloadFloaters(string windowName, Rectangle bounds)
    {
        if (this.WebView2 is null) return;

        string script =
            $"if (window.manaSSF && window.manaSSF.callbacks && window.manaSSF.callbacks['restartFloaterCallback']) {{ window.manaSSF.callbacks['restartFloaterCallback']({{ windowName: {JsonSerializer.Serialize(windowName)}, bounds: {{ x: {bounds.X}, y: {bounds.Y}, width: {bounds.Width}, height: {bounds.Height} }} }}); }}";
        await this.WebView2.ExecuteScriptAsync(script);
    }

    public async Task SendMiniViewChange(bool isMiniViewEnabled)
    {
        if (this.WebView2 is null) return;

        string jsBoolean = isMiniViewEnabled ? "true" : "false";
        string script =
            "if (window.manaSSF && window.manaSSF.callbacks && typeof window.manaSSF.callbacks['miniViewChangeCallback'] === 'function') { window.manaSSF.callbacks['miniViewChangeCallback'](" + jsBoolean + "); }";
        try
        {
            await this.WebView2.ExecuteScriptAsync(script);
        }
        catch (Exception ex)
        {
            Logger.Warning(ex, "Failed to execute mini view script.");
        }
    }

    public async Task SendWriteImageToClipboard(string sourceUri)
    {
        if (this.WebView2 is null) return;

        var jsUri = JsonSerializer.Serialize(sourceUri);
        string script =
            "if (window.manaSSF && window.manaSSF.callbacks && typeof window.manaSSF.callbacks['writeImageToClipboardCallback'] === 'function') { window.manaSSF.callbacks['writeImageToClipboardCallback'](" + jsUri + "); }";
        try
        {
            await this.WebView2.ExecuteScriptAsync(script);
        }
        catch (Exception ex)
        {
            Logger.Warning(ex, "Failed to execute write image to clipboard script.");
        }
    }

    public Task SendProtocol(string uri)
    {
        if (string.IsNullOrWhiteSpace(uri))
            return Task.CompletedTask;

        var jsUri = JsonSerializer.Serialize(uri);
        string script =
            "(function() { try { if (window.manaSSF && window.manaSSF.callbacks && typeof window.manaSSF.callbacks['protocolHandlerCallback'] === 'function') { window.manaSSF.callbacks['protocolHandlerCallback'](" +
            jsUri + "); } } catch (e) { } })();";

        return this.dispatcher.InvokeAsync(async () =>
        {
            if (this.WebView2 is null || this.WebView2.CoreWebView2 is null || !this.IsClientReady)
            {
                this.protocolHandlerService.CacheForRetry(uri);
                return;
            }
            try
            {
                await this.WebView2.ExecuteScriptAsync(script);
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, "Failed to execute script for {Uri}.", uri);
            }
        });
    }

    public Task SendPhoneNumber(string uri)
    {
        if (string.IsNullOrWhiteSpace(uri))
            return Task.CompletedTask;

        var jsUri = JsonSerializer.Serialize(uri);
        string script =
            "(function() { try { if (window.manaSSF && window.manaSSF.callbacks && typeof window.manaSSF.callbacks['phoneNumberCallback'] === 'function') { window.manaSSF.callbacks['phoneNumberCallback'](" +
            jsUri + "); } } catch (e) { } })();";

        return this.dispatcher.InvokeAsync(async () =>
        {
            if (this.WebView2 is null || this.WebView2.CoreWebView2 is null || !this.IsClientReady)
            {
                this.protocolHandlerService.CachePhoneNumberForRetry(uri);
                return;
            }
            try
            {
                await this.WebView2.ExecuteScriptAsync(script);
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, "Failed to execute phone number script for {Uri}.", uri);
            }
        });
    }

    private void SendScreenSettings()
    {
        dispatcher.Invoke(async () =>
        {
            if (this.WebView2 is null || !this.IsClientReady) return;

            string script =
                "if (window.manaSSF && window.manaSSF.callbacks && window.manaSSF.callbacks['screenSettingsCallback']) { window.manaSSF.getScreenSettings(); }";
            try
            {
                await this.WebView2.ExecuteScriptAsync(script);
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, "Failed to execute screen settings sync script.");
            }
        });
    }
}
