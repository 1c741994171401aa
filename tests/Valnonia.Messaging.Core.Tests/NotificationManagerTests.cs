/*
 * Drives the toast and call notification managers with JSON payloads shaped like page messages,
 * then checks where each user action ends up: the managers' events, the bridge log, the
 * bring-to-front record and the page's posted messages. The recorders are instance fields, and
 * xUnit builds a new class instance for each test, so every test starts with empty logs. ShowToast
 * and Handle wrap the parse-then-HandleAsync sequence. The last test builds the real custom call
 * window manager on reflection-based fakes to replay a late window close.
 */
using System.Text.Json;
using Valnonia.Messaging.Core.Application.DTOs.Notification;
using Valnonia.Messaging.Core.Application.Notifications;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Services.Notification;

namespace Valnonia.Messaging.Core.Tests;

public class NotificationManagerTests
{
    private readonly RecordingBridge bridge = new();
    private readonly FakeBringToFront front = new();
    private readonly RecordingPage web = new();
    private readonly FakeToastManagers toasts = new();
    private readonly FakeCallManager calls = new();

    /// <summary>
    /// One FakeToastManagers object is passed as both the custom and the native toast service. Only
    /// the custom side records, so Assert.Single requires that default settings send the id-5
    /// payload to the custom manager exactly once.
    /// </summary>
    private async Task<(ToastNotificationsManagerService Manager, IToastNotificationViewModel Toast)> ShowToast()
    {
        var settings = new MemoryConfig().Settings();
        var manager = new ToastNotificationsManagerService(this.toasts, this.toasts, settings, this.bridge, this.front, this.web);
        using var doc = JsonDocument.Parse("""{"id":5,"title":"Hello","body":"Hi there","data":{"room":"r1"}}""");
        await manager.HandleAsync(doc.RootElement, this.web);
        return (manager, Assert.Single(this.toasts.Custom));
    }

    /// <summary>
    /// Runs one payload through a fresh call manager and returns the last view model it showed. The
    /// result is null when nothing was shown, as with the close action; the ! only suppresses the
    /// nullable warning.
    /// </summary>
    private async Task<ICallNotificationViewModel> Handle(string payload)
    {
        using var doc = JsonDocument.Parse(payload);
        await new CallNotificationsManagerService(this.calls, this.bridge).HandleAsync(doc.RootElement, this.web);
        return this.calls.Shown.LastOrDefault()!;
    }

    [Fact]
    public async Task ToastClickReachesTheBridgeAndBringsMainToFront()
    {
        var (manager, toast) = await ShowToast();
        int? clicked = null;
        // The id arrives as int? and equals the payload's id, 5.
        manager.OnClickAction += (id, _) => clicked = id;

        // Invoking the view model's click callback, as the toast UI would, must reach three
        // places: the manager event, the bridge and the main window.
        toast.OnClickAction!();

        Assert.Equal(5, clicked);
        Assert.Equal(["toast:5"], this.bridge.Calls);
        Assert.Equal(["main"], this.front.Windows);
    }

    [Fact]
    public async Task ToastReplyIsPostedToThePage()
    {
        var (manager, toast) = await ShowToast();
        string? replied = null;
        manager.OnToastReplied += (_, text) => replied = text;

        // The posted JSON pairs the reply text with toast id 5 from the payload.
        toast.OnReply!("on my way");

        Assert.Equal("on my way", replied);
        Assert.Equal("""{"type":"toast-reply","id":5,"replyText":"on my way"}""", Assert.Single(this.web.Posted));
    }

    [Fact]
    public async Task CallAcceptReachesTheBridge()
    {
        var call = await Handle("""{"id":9,"callerName":"Ada","acceptButtonText":"Accept"}""");
        Assert.Equal("Ada", call.CallerName);

        // The callback takes the action name as a string. The bridge logs only that action, not
        // the call id 9.
        call.sendCallNotificationCallback!("notification-accept");

        Assert.Equal(["call:notification-accept"], this.bridge.Calls);
    }

    [Fact]
    public async Task CloseActionClosesTheCallWindow()
    {
        // A close action closes the window and shows nothing, so Handle returns null here.
        await Handle("""{"action":"close"}""");
        Assert.Equal(1, this.calls.Closed);
        Assert.Empty(this.calls.Shown);
    }

    /// <summary>
    /// A call window closed by the page fades out; a call arriving meanwhile gets a new window,
    /// and the old window's Closed must not make the manager forget the new one.
    /// </summary>
    [Fact]
    public void LateClosedOfAnOldCallWindowKeepsTheNewOne()
    {
        var windows = new List<Fake<ICustomCallWindow>>();
        var factory = Fake<ICustomCallWindowFactory>.Create();
        // Each Create call makes and records a new window fake, so windows[i] is the i-th window
        // the manager asked for.
        factory.Answers["Create"] = () =>
        {
            windows.Add(Fake<ICustomCallWindow>.Create());
            return windows[^1].Object;
        };
        // InlineDispatcher runs UI work at once, so each manager call below is complete before the
        // next line runs.
        var manager = new CustomCallNotificationManager(factory.Object, new InlineDispatcher(), Fake<INotificationDisplayManager>.Create().Object);
        var (first, second, third) = (Fake<ICallNotificationViewModel>.Create().Object, Fake<ICallNotificationViewModel>.Create().Object, Fake<ICallNotificationViewModel>.Create().Object);

        manager.ShowToast(first);
        manager.CloseToast();
        manager.ShowToast(second);
        ((EventHandler)windows[0].Events["Closed"]).Invoke(windows[0].Object, EventArgs.Empty);
        manager.ShowToast(third);

        // Exactly two windows means third reused window 1. If the late Closed had cleared the
        // manager's reference, a third window would have been created.
        Assert.Equal(2, windows.Count);
        Assert.Contains($"UpdateFromViewModel:{third}", windows[1].Calls);
    }

    /// <summary>
    /// Both interfaces are implemented explicitly on one object, so only the custom path leaves a
    /// trace in Custom.
    /// </summary>
    private sealed class FakeToastManagers : ICustomToastNotificationManager, INativeToastService
    {
        public List<IToastNotificationViewModel> Custom { get; } = [];

        void ICustomToastNotificationManager.ShowToast(IToastNotificationViewModel toast) => this.Custom.Add(toast);

        void INativeToastService.ShowToast(IToastNotificationViewModel toast) { }
    }

    private sealed class FakeCallManager : ICustomCallNotificationManager
    {
        public List<ICallNotificationViewModel> Shown { get; } = [];
        public int Closed { get; private set; }

        public void ShowToast(ICallNotificationViewModel viewModel) => this.Shown.Add(viewModel);

        public void CloseToast() => this.Closed++;
    }
}
