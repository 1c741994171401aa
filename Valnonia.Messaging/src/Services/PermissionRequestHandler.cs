using Microsoft.Web.WebView2.Core;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Services;

/// <summary>
/// Answers the page's microphone, camera and location requests from the settings, so the user is
/// never asked; other permission kinds keep the web view's default behaviour.
/// </summary>
public class PermissionRequestHandler : IPermissionRequestHandler
{
    private static readonly ILogger Logger = Log.ForContext<PermissionRequestHandler>();
    private readonly IAppSettingsService appSettingsService;

    public PermissionRequestHandler(IAppSettingsService appSettingsService)
    {
        this.appSettingsService = appSettingsService;
    }

    public void HandlePermissionRequested(object? sender, EventArgs e)
    {
        if (e is not CoreWebView2PermissionRequestedEventArgs args)
        {
            return;
        }

        bool? allowed = args.PermissionKind switch
        {
            CoreWebView2PermissionKind.Microphone => this.appSettingsService.IsMicrophoneEnabled,
            CoreWebView2PermissionKind.Camera => this.appSettingsService.IsCameraEnabled,
            CoreWebView2PermissionKind.Geolocation => this.appSettingsService.IsGeolocationEnabled,
            _ => null
        };
        if (allowed is null)
        {
            return;
        }

        args.State = allowed.Value ? CoreWebView2PermissionState.Allow : CoreWebView2PermissionState.Deny;
        Logger.Information("Permission {Kind} for {Uri}: {State}", args.PermissionKind, args.Uri, args.State);
    }
}
