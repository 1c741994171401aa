using System.Collections.Concurrent;
using Microsoft.Toolkit.Uwp.Notifications;
using Serilog;
using Valnonia.Messaging.Core.Application.DTOs.Notification;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Core.Resources;

namespace Valnonia.Messaging.Services.Notification;

/// <summary>
/// Shows toasts as Windows notifications (Action Center) and hands clicks and replies back to the
/// toast's callbacks on the UI thread.
/// </summary>
public class NativeToastService : INativeToastService
{
    private static readonly ILogger Logger = Log.ForContext<NativeToastService>();

    private const string ToastIdArgument = "toastId";
    private const string ActionArgument = "action";
    private const string ReplyAction = "reply";
    private const string ReplyTextBoxId = "replyText";

    /// <summary>
    /// Windows rejects toast tags longer than this.
    /// </summary>
    private const int MaxTagLength = 64;

    private readonly IDispatcherService dispatcherService;

    /// <summary>
    /// The shown toasts by id, so an activation, which carries only the arguments, finds the
    /// toast's callbacks. An entry is removed when its toast is activated.
    /// </summary>
    private readonly ConcurrentDictionary<int, IToastNotificationViewModel> toasts = new();

    public NativeToastService(IDispatcherService dispatcherService)
    {
        this.dispatcherService = dispatcherService;
        ToastNotificationManagerCompat.OnActivated += this.OnActivated;
    }

    public void ShowToast(IToastNotificationViewModel toast)
    {
        try
        {
            var builder = new ToastContentBuilder()
                .AddArgument(ToastIdArgument, toast.Id)
                .AddText(toast.Title ?? string.Empty);

            if (!string.IsNullOrEmpty(toast.Body))
            {
                builder.AddText(toast.Body);
            }

            if (toast.HasReply)
            {
                builder
                    .AddInputTextBox(ReplyTextBoxId)
                    .AddButton(new ToastButton()
                        .SetContent(Strings.CustomToastWindow_Reply_Button)
                        .SetTextBoxId(ReplyTextBoxId)
                        .AddArgument(ActionArgument, ReplyAction));
            }

            this.toasts[toast.Id] = toast;
            builder.Show(notification =>
            {
                // A toast with the same tag replaces the earlier one in the Action Center.
                if (!string.IsNullOrEmpty(toast.Tag) && toast.Tag.Length <= MaxTagLength)
                {
                    notification.Tag = toast.Tag;
                }
            });
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed to show native toast {Id}.", toast.Id);
        }
    }

    private void OnActivated(ToastNotificationActivatedEventArgsCompat e)
    {
        try
        {
            var arguments = ToastArguments.Parse(e.Argument);
            if (!arguments.TryGetValue(ToastIdArgument, out var idText)
                || !int.TryParse(idText, out var id)
                || !this.toasts.TryRemove(id, out var toast))
            {
                Logger.Warning("Activation of an unknown native toast: {Argument}", e.Argument);
                return;
            }

            // Activation arrives on a background thread; the callbacks post to the web view.
            if (arguments.TryGetValue(ActionArgument, out var action) && action == ReplyAction)
            {
                var replyText = e.UserInput.TryGetValue(ReplyTextBoxId, out var input) ? input as string : null;
                if (!string.IsNullOrEmpty(replyText))
                {
                    this.dispatcherService.Invoke(() => toast.OnReply?.Invoke(replyText));
                }
            }
            else
            {
                this.dispatcherService.Invoke(() => toast.OnClickAction?.Invoke());
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed to handle native toast activation.");
        }
    }
}
