/*
 * Tests how web-message handlers read JSON payloads: SetBadgeHandler, ShowToastBatchHandler and
 * SendLogsHandler each get a parsed JsonElement and small sinks that record what reached them.
 * RecordingPage is passed as the message service argument to HandleAsync.
 */
using System.Text.Json;
using Valnonia.Messaging.Core.Api.Handlers;
using Valnonia.Messaging.Core.Application.DTOs.Notification;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Core.Services;

namespace Valnonia.Messaging.Core.Tests;

public class HandlerPayloadTests
{
    /// <summary>
    /// Parses a literal payload into the JsonElement the handlers take.
    /// </summary>
    private static JsonElement Json(string json) => JsonDocument.Parse(json).RootElement;

    [Theory]
    [InlineData("{\"count\":-1}")]
    [InlineData("{\"count\":3.5}")]
    [InlineData("{\"count\":\"4\"}")]
    [InlineData("{}")]
    public async Task SetBadgeIgnoresCountsThatAreNotNonNegativeIntegers(string payload)
    {
        // The count starts at 5, so any change from a rejected payload would show. The cases are a
        // negative number, a fraction, a number sent as a string and a missing count.
        var badge = new BadgeService { CurrentCount = 5 };

        await new SetBadgeHandler(badge).HandleAsync(Json(payload), null!);

        Assert.Equal(5, badge.CurrentCount);
    }

    [Theory]
    [InlineData("custom", true)]
    [InlineData("native", false)]
    public async Task ToastBatchIsReadIntoToastsShownInTheConfiguredStyle(string style, bool custom)
    {
        // NotificationStyle is read from the HKLM source and decides which sink receives the
        // toast.
        var settings = new MemoryConfig().With(SettingSource.Hklm, "NotificationStyle", style).Settings();
        var (customSink, nativeSink, manager) = (new ToastSink(), new ToastSink(), new ToastEvents());
        var handler = new ShowToastBatchHandler(customSink, nativeSink, settings, manager);

        // The batch mixes key case ("Title"), an entry with an empty title, a null and an entry
        // with only an id. Only the first reaches a sink, so null entries and entries without a
        // non-empty title are skipped.
        await handler.HandleAsync(Json("""
            [{"id":7,"Title":"Ann","body":"Lunch?","tag":"chat-1","hasReply":true,"sticky":true,"displayTime":5000,"data":{"streamId":"s1"}},
             {"id":8,"title":""}, null, {"id":9}]
            """), new RecordingPage());

        var toast = Assert.IsType<ToastNotificationViewModel>(Assert.Single(custom ? customSink.Shown : nativeSink.Shown));
        Assert.Empty(custom ? nativeSink.Shown : customSink.Shown);
        Assert.Equal((7, "Ann", "Lunch?", "chat-1", true, true, 5000), (toast.Id, toast.Title, toast.Body, toast.Tag, toast.HasReply, toast.Sticky, toast.DisplayTime));
        // Data holds the nested JSON object as it was sent.
        Assert.Equal("{\"streamId\":\"s1\"}", JsonSerializer.Serialize(toast.Data));

        // Both callbacks forward to the manager with the toast's id 7; the reply also carries its
        // text.
        toast.OnReply!("on my way");
        toast.OnClickAction!();
        Assert.Equal(new[] { "reply:7:on my way", "click:7" }, manager.Events);
    }

    [Theory]
    [InlineData("{\"LOGNAME\":\"web\",\"LogFiles\":[{\"FILENAME\":\"a.log\",\"contents\":\"x\"}]}", "web:a.log")]
    [InlineData("{\"logName\":5}", null)]
    public async Task SendLogsReadsWebLogsInAnyCase(string payload, string? expected)
    {
        var troubleshooting = new WebLogSink();

        await new SendLogsHandler(troubleshooting).HandleAsync(Json(payload), new RecordingPage());

        // Property names match in any case. A logName that is not a string means AddWebLogs is
        // never called, so Received stays null.
        Assert.Equal(expected, troubleshooting.Received);
    }

    private sealed class ToastSink : ICustomToastNotificationManager, INativeToastService
    {
        public readonly List<IToastNotificationViewModel> Shown = new();
        public void ShowToast(IToastNotificationViewModel toast) => Shown.Add(toast);
    }

    private sealed class ToastEvents : IToastNotificationsManagerService
    {
        public readonly List<string> Events = new();
        /// <summary>
        /// The events are inert; these tests record only the Trigger calls.
        /// </summary>
        public event Action<int, string>? OnToastReplied { add { } remove { } }
        public event Action<int, IToastNotificationViewModel>? OnClickAction { add { } remove { } }
        public string MessageType => "toast-events";
        public Task HandleAsync(JsonElement payload, IWebMessageService webMessageService) => Task.CompletedTask;
        public void TriggerToastReplied(int id, string replyText) => Events.Add($"reply:{id}:{replyText}");
        /// <summary>
        /// Records toast.Id rather than id, so the assertion also checks which toast was handed
        /// over.
        /// </summary>
        public void TriggerToastClicked(int id, IToastNotificationViewModel toast) => Events.Add($"click:{toast.Id}");
    }

    private sealed class WebLogSink : ITroubleshootingService
    {
        public string? Received;
        public void AddWebLogs(ITroubleshootingService.WebLogs logs) =>
            Received = $"{logs.LogName}:{string.Join(",", logs.LogFiles?.Select(f => f.Filename) ?? [])}";
        public void RegisterWebLogRetriever(string? logName) { }
        public Task DownloadLogsAsync() => Task.CompletedTask;
        public void OpenCrashDumpsFolder() { }
    }
}
