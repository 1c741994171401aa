using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Web.WebView2.Core;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Core.Resources;
using Valnonia.Messaging.Enums;
using Valnonia.Messaging.Services.InjectionServices;

namespace Valnonia.Messaging.Services;

/// <summary>
/// Polices the main web view: app links go to the protocol handler, domains outside WhitelistUrl
/// are blocked, pop-outs on the pod open as app windows and other new windows open in the default
/// browser. When the loaded page is replaced, the state it had set up is reset.
/// </summary>
public class NavigationService : INavigationService
{
    private static readonly ILogger Logger = Log.ForContext<NavigationService>();
    private static readonly string[] AppLinkSchemes = { "valnonia:", "tel:", "sms:" };
    private readonly IPresenceService presenceService;
    private readonly IBadgeService badgeService;
    private readonly INotificationDisplayManager notificationDisplayManager;
    private readonly IClientReadyReceiver clientReadyReceiver;
    private readonly IAppSettingsService appSettingsService;
    private readonly IMessageBoxService messageBoxService;
    private readonly IProtocolHandlerService protocolHandlerService;
    private readonly IMiniViewService miniViewService;
    private readonly Func<bool> isClientReady;

    public NavigationService(
        IPresenceService presenceService,
        IBadgeService badgeService,
        INotificationDisplayManager notificationDisplayManager,
        IClientReadyReceiver clientReadyReceiver,
        IAppSettingsService appSettingsService,
        IMessageBoxService messageBoxService,
        IProtocolHandlerService protocolHandlerService,
        IMiniViewService miniViewService,
        Func<bool> isClientReady)
    {
        this.presenceService = presenceService;
        this.badgeService = badgeService;
        this.notificationDisplayManager = notificationDisplayManager;
        this.clientReadyReceiver = clientReadyReceiver;
        this.appSettingsService = appSettingsService;
        this.messageBoxService = messageBoxService;
        this.protocolHandlerService = protocolHandlerService;
        this.miniViewService = miniViewService;
        this.isClientReady = isClientReady;
    }

    public void HandleWebViewEvent(object? sender, EventArgs e)
    {
        switch (e)
        {
            case CoreWebView2NavigationStartingEventArgs navigation:
                this.OnNavigationStarting(navigation);
                break;
            case CoreWebView2NewWindowRequestedEventArgs newWindow:
                this.OnNewWindowRequested(newWindow);
                break;
            case CoreWebView2ContentLoadingEventArgs:
                this.OnContentLoading();
                break;
        }
    }

    private void OnNavigationStarting(CoreWebView2NavigationStartingEventArgs e)
    {
        if (this.TryHandleAppLink(e.Uri))
        {
            e.Cancel = true;
            return;
        }

        // Only web pages are policed; about:blank, data: and the like load as they are.
        if (!TryGetWebUri(e.Uri, out var uri))
        {
            return;
        }

        if (!this.IsAllowedHost(uri.Host))
        {
            e.Cancel = true;
            this.ShowBlocked(uri.Host);
            return;
        }
    }

    /// <summary>
    /// A new document replaces the page, so whatever the ready client had set up (presence,
    /// badge, toasts, mini view) must wait for the new page to announce itself. A navigation that
    /// becomes a download loads no document and keeps the page.
    /// </summary>
    private void OnContentLoading()
    {
        if (this.isClientReady())
        {
            this.ResetClientState();
        }
    }

    private void OnNewWindowRequested(CoreWebView2NewWindowRequestedEventArgs e)
    {
        // The web view never opens windows of its own.
        e.Handled = true;

        if (this.TryHandleAppLink(e.Uri))
        {
            return;
        }

        if (!TryGetWebUri(e.Uri, out var uri))
        {
            Logger.Warning("Ignored a new window for {Uri}: not a web address.", e.Uri);
            return;
        }

        if (!this.IsAllowedHost(uri.Host))
        {
            this.ShowBlocked(uri.Host);
            return;
        }

        if (this.IsPodHost(uri.Host))
        {
            var name = string.IsNullOrWhiteSpace(e.Name) ? uri.AbsolutePath : e.Name;
            ServiceConfigurator.ServiceProvider.GetRequiredService<IWindowFactory>().CreatePopoutWindow(name, e.Uri);
            return;
        }

        Logger.Information("Opening external link {Uri} in the default browser.", e.Uri);
        try
        {
            Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed to open {Uri} in the default browser.", e.Uri);
        }
    }

    /// <summary>
    /// valnonia:, tel: and sms: links are handed to the page through the protocol handler instead
    /// of being loaded.
    /// </summary>
    private bool TryHandleAppLink(string uri)
    {
        if (!AppLinkSchemes.Any(scheme => uri.StartsWith(scheme, StringComparison.OrdinalIgnoreCase)))
        {
            return false;
        }

        this.protocolHandlerService.ProcessArgs(new[] { uri });
        return true;
    }

    private static bool TryGetWebUri(string uri, out Uri parsed) =>
        Uri.TryCreate(uri, UriKind.Absolute, out parsed!) && (parsed.Scheme == Uri.UriSchemeHttps || parsed.Scheme == Uri.UriSchemeHttp);

    private bool IsPodHost(string host) =>
        Uri.TryCreate(this.appSettingsService.PodUrl, UriKind.Absolute, out var pod) && string.Equals(pod.Host, host, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Without a whitelist every host is allowed. Entries are hosts or URLs, "*" allows all, and a
    /// host also allows its subdomains; the pod itself is always allowed.
    /// </summary>
    private bool IsAllowedHost(string host)
    {
        var whitelist = this.appSettingsService.WhitelistUrl;
        if (whitelist is null || whitelist.Count == 0 || this.IsPodHost(host))
        {
            return true;
        }

        foreach (var entry in whitelist)
        {
            var allowed = Uri.TryCreate(entry, UriKind.Absolute, out var entryUri) && entryUri.Host.Length > 0 ? entryUri.Host : entry.Trim('/');
            if (allowed == "*" || host.Equals(allowed, StringComparison.OrdinalIgnoreCase) || host.EndsWith("." + allowed, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }
        return false;
    }

    private void ShowBlocked(string host)
    {
        Logger.Warning("Blocked navigation to {Host}: not in the whitelist.", host);
        // The box is shown after the web view's event returns; a modal loop inside its handler
        // would stall the navigation.
        SynchronizationContext.Current?.Post(_ => this.messageBoxService.Show(
            string.Format(Strings.NavigationService_BlockedDomain_Message_Format, host),
            Strings.App_Name,
            MessageBoxButton.Ok,
            MessageBoxIcon.Warning), null);
    }

    private void ResetClientState()
    {
        Logger.Information("The page is reloading; resetting client ready, presence, badge, toasts and mini view.");
        this.clientReadyReceiver.IsClientReady = false;
        this.presenceService.CurrentStatus = PresenceCategory.NoPresence;
        this.badgeService.CurrentCount = 0;
        this.notificationDisplayManager.CloseAllToasts();
        // The new page announces mini view support again if it has it.
        this.miniViewService.SetMiniViewFeatureEnabled(false);
    }
}
