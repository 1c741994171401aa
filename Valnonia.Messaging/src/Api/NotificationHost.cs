using System.Runtime.InteropServices;
using System.Text.Json;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Api;

/// <summary>
/// COM host for handling toast notifications.
/// </summary>
[ComVisible(true)]
[ClassInterface(ClassInterfaceType.AutoDual)]
public class NotificationHost
{
    private static readonly ILogger Logger = Log.ForContext<NotificationHost>();
    private readonly IToastNotificationsManagerService toastHandler;
    private readonly IWebMessageService webMessageService;

    public NotificationHost(
        IToastNotificationsManagerService toastHandler,
        IWebMessageService webMessageService
    )
    {
        this.toastHandler = toastHandler;
        this.webMessageService = webMessageService;
    }

    /// <summary>
    /// Malformed JSON makes JsonDocument.Parse throw to the caller, and the toast handler is never
    /// called.
    /// </summary>
    public void Show(string jsonPayload)
    {
        var element = JsonDocument.Parse(jsonPayload).RootElement;

        // The parsed root element and the message service are handed over so the handler can post
        // results back to the page. Script cannot await the handler, so a failure is logged.
        this.toastHandler.HandleAsync(element, this.webMessageService).ContinueWith(
            t => Logger.Error(t.Exception, "Failed to show toast from NotificationHost."), TaskContinuationOptions.OnlyOnFaulted);
    }
}
