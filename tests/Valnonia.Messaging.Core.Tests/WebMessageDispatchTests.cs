/*
 * Tests the web message dispatcher, which reads a JSON message with "type" and "payload" and hands
 * it to the handler whose MessageType matches. It also tests individual handlers through that
 * dispatcher. The first group checks routing: how the payload is passed, which messages are
 * dropped, which handler wins when types repeat, and that a throwing handler does not stop later
 * messages. The rest sends one message per handler and checks its effect on recording fakes.
 * Fake<T> keeps a Calls list of "Method:arg" strings and an Answers map from member name to return
 * value.
 */
using System.Text.Json;
using Valnonia.Messaging.Core.Api;
using Valnonia.Messaging.Core.Api.Handlers;
using Valnonia.Messaging.Core.Application.DTOs.Settings;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Core.Services;
using Valnonia.Messaging.Enums;

namespace Valnonia.Messaging.Core.Tests;

public class WebMessageDispatchTests
{
    /// <summary>
    /// Builds a dispatcher holding only the given handler. When no page is given, a fresh recording
    /// page is used.
    /// </summary>
    private static Task Dispatch(IApiHandler handler, string message, IWebMessageService? web = null) =>
        new WebMessageDispatcher([handler]).DispatchAsync(message, web ?? new RecordingPage());

    [Fact]
    public async Task PostedSetBadgeReachesBadgeService()
    {
        var badge = new BadgeService();
        await Dispatch(new SetBadgeHandler(badge), """{"type":"set-badge","payload":{"count":4}}""");
        Assert.Equal(4, badge.CurrentCount);
    }

    [Fact]
    public async Task PayloadIsPassedAsItIsOrEmptyObjectAndOutlivesTheAwait()
    {
        var handler = new RecordingHandler();
        var dispatcher = new WebMessageDispatcher([handler]);
        await dispatcher.DispatchAsync("""{"type":"record","payload":[1,2]}""", new RecordingPage());
        await dispatcher.DispatchAsync("""{"type":"record"}""", new RecordingPage());
        Assert.Equal(["[1,2]", "{}"], handler.Payloads);
    }

    [Fact]
    public async Task UnknownTypeAndMalformedMessagesAreDropped()
    {
        var handler = new RecordingHandler();
        // The five cases are an unknown type, a type differing only in case (matching is
        // case-sensitive), text that is not JSON, an object with no "type", and an array root.
        // None may reach the handler, and none may throw out of DispatchAsync.
        foreach (var message in new[] { """{"type":"nope","payload":{}}""", """{"type":"RECORD"}""", "not json", """{"payload":{}}""", "[]" })
        {
            await Dispatch(handler, message);
        }

        Assert.Empty(handler.Payloads);
    }

    [Fact]
    public async Task FirstHandlerRegisteredForATypeWins()
    {
        var (first, second) = (new RecordingHandler(), new RecordingHandler());
        // Both handlers claim "record", but only the first one registered receives the message.
        await new WebMessageDispatcher([first, second]).DispatchAsync("""{"type":"record"}""", new RecordingPage());
        Assert.Equal((1, 0), (first.Payloads.Count, second.Payloads.Count));
    }

    [Fact]
    public async Task ThrowingHandlerDoesNotStopTheNextMessage()
    {
        var badge = new BadgeService();
        var dispatcher = new WebMessageDispatcher([new ThrowingHandler(), new SetBadgeHandler(badge)]);
        // ThrowingHandler throws, and this await would fail the test if the exception escaped the
        // dispatcher. The next message must still reach the badge handler.
        await dispatcher.DispatchAsync("""{"type":"boom"}""", new RecordingPage());
        await dispatcher.DispatchAsync("""{"type":"set-badge","payload":{"count":2}}""", new RecordingPage());
        Assert.Equal(2, badge.CurrentCount);
    }

    [Fact]
    public async Task ActivateBringsMainWindowToFront()
    {
        var front = new FakeBringToFront();
        await Dispatch(new ActivateHandler(front), """{"type":"activate"}""");
        Assert.Equal(["main"], front.Windows);
    }

    [Fact]
    public async Task BringToFrontBringsTheNamedWindow()
    {
        var front = new FakeBringToFront();
        await Dispatch(new BringToFrontHandler(front), """{"type":"bring-to-front","payload":{"windowName":"floater-1"}}""");
        Assert.Equal(["floater-1"], front.Windows);
    }

    [Fact]
    public async Task BridgePingAnswersThePage()
    {
        var web = new RecordingPage();
        await Dispatch(new BridgePingHandler(), """{"type":"bridge-ping"}""", web);
        Assert.Equal("""{"type":"bridge-pong"}""", Assert.Single(web.Posted));
    }

    [Fact]
    public async Task ClientReadyMarksTheBridgeReadyAndTracksLogin()
    {
        var (bridge, web, analytics) = (new RecordingBridge(), new RecordingPage(), new AnalyticsService());
        // Registering the page with analytics makes tracked events post to it, which is how the
        // Login action is observed.
        analytics.RegisterAnalyticsHandler(web);

        await Dispatch(new ClientReadyHandler(bridge, analytics), """{"type":"client-ready"}""", web);

        Assert.True(bridge.IsClientReady);
        Assert.Contains("\"action_type\":\"Login\"", Assert.Single(web.Posted));
    }

    [Fact]
    public async Task CloseAllWindowsResetsTheClientAndClosesAllButMain()
    {
        var (bridge, web, analytics) = (new RecordingBridge(), new RecordingPage(), new AnalyticsService());
        analytics.RegisterAnalyticsHandler(web);
        var badge = new BadgeService { CurrentCount = 3 };
        var presence = new PresenceService(bridge, () => true) { CurrentStatus = PresenceCategory.Busy };
        var toasts = Fake<INotificationDisplayManager>.Create();
        // The windows are told apart by their Tag. Only the one tagged "main" must stay open.
        var (main, floater, windows) = (Fake<IWindow>.Create(), Fake<IWindow>.Create(), Fake<IApplicationWindowProvider>.Create());
        main.Answers["get_Tag"] = () => "main";
        floater.Answers["get_Tag"] = () => "floater-1";
        windows.Answers["GetAllWindows"] = () => new[] { main.Object, floater.Object };

        await Dispatch(new CloseAllWindowsHandler(windows.Object, badge, presence, toasts.Object, new InlineDispatcher(), analytics),
            """{"type":"close-all-windows"}""", web);

        Assert.Equal(0, badge.CurrentCount);
        // Resetting presence sends NO_PRESENCE through the bridge.
        Assert.Equal(["presence:NO_PRESENCE"], bridge.Calls);
        Assert.Equal(["CloseAllToasts"], toasts.Calls);
        Assert.Equal((false, true), (main.Calls.Contains("Close"), floater.Calls.Contains("Close")));
        Assert.Contains("\"action_type\":\"Logout\"", Assert.Single(web.Posted));
    }

    [Fact]
    public async Task CloseNotificationClosesTheToastById()
    {
        var toasts = Fake<INotificationDisplayManager>.Create();
        // The numeric notificationId in the payload reaches CloseToast as 42.
        await Dispatch(new CloseNotificationHandler(toasts.Object), """{"type":"close-notification","payload":{"notificationId":42}}""");
        Assert.Equal(["CloseToast:42"], toasts.Calls);
    }

    [Fact]
    public async Task ScreenSettingsGetPostsScreensPositionDisplayAndTheme()
    {
        var (web, settings, screens) = (new RecordingPage(), new MemoryConfig().Settings(), Fake<IScreenService>.Create());
        // The position is stored as "BottomLeft", but the posted reply carries it lowercased. The
        // screen is serialized with camelCase names, and unset fields appear as null.
        settings.NotificationPosition = "BottomLeft";
        settings.NotificationDisplay = "2";
        screens.Answers["GetScreens"] = () => new[] { new DisplayModel { Id = "A", Index = 1 } };

        await Dispatch(new GetScreenSettingsHandler(settings, screens.Object, Fake<IThemeService>.Create().Object), """{"type":"screen-settings-get"}""", web);

        Assert.Equal("""{"type":"screen-settings-data","screens":[{"id":"A","name":null,"isPrimary":false,"index":1,"bounds":null,"workArea":null}],"notificationPosition":"bottomleft","notificationDisplay":"2","theme":"dark"}""",
            Assert.Single(web.Posted));
    }

    [Fact]
    public async Task OpenScreenSnippetPassesHideOnCapture()
    {
        var snippets = Fake<IScreenSnippetService>.Create();
        await Dispatch(new ScreenSnippetHandler(snippets.Object), """{"type":"open-screen-snippet","payload":{"hideOnCapture":true}}""");
        // The hideOnCapture flag from the payload is passed straight to the snippet call.
        Assert.Equal(["DoScreenSnippetAsync:True"], snippets.Calls);
    }

    [Fact]
    public async Task MiniViewFlagsReachTheMiniViewService()
    {
        var miniView = Fake<IMiniViewService>.Create();
        // Each handler takes only its own message type, and the calls are recorded in the order
        // the messages were sent.
        var dispatcher = new WebMessageDispatcher([new SetMiniViewEnabledHandler(miniView.Object), new SetMiniViewFeatureEnabledHandler(miniView.Object)]);

        await dispatcher.DispatchAsync("""{"type":"set-mini-view-feature-enabled","payload":{"isMiniViewFeatureEnabled":true}}""", new RecordingPage());
        await dispatcher.DispatchAsync("""{"type":"set-mini-view-enabled","payload":{"isMiniViewEnabled":false}}""", new RecordingPage());

        Assert.Equal(["SetMiniViewFeatureEnabled:True", "SetMiniViewEnabled:False"], miniView.Calls);
    }

    [Fact]
    public async Task UpdateScreenSettingsStoresAndPersistsPositionAndDisplay()
    {
        var config = new MemoryConfig();
        var settings = config.Settings();
        // The payload's lowercase position and numeric display come back as "BottomLeft" and the
        // string "2". Only the position is checked for persistence under the Hkcu source.
        await Dispatch(new UpdateScreenSettingsHandler(settings),
            """{"type":"update-screen-settings","payload":{"notificationPosition":"bottomleft","notificationDisplay":2}}""");
        Assert.Equal(("BottomLeft", "2"), (settings.NotificationPosition, settings.NotificationDisplay));
        Assert.Equal("BottomLeft", config.Values[(SettingSource.Hkcu, "NotificationPosition")]);
    }

    /// <summary>
    /// Keeps the raw JSON text of each payload it receives, read after a one-millisecond delay.
    /// </summary>
    private sealed class RecordingHandler : IApiHandler
    {
        public List<string> Payloads { get; } = [];

        public string MessageType => "record";

        public async Task HandleAsync(JsonElement payload, IWebMessageService webMessageService)
        {
            await Task.Delay(1);
            this.Payloads.Add(payload.GetRawText());
        }
    }

    private sealed class ThrowingHandler : IApiHandler
    {
        public string MessageType => "boom";

        /// <summary>
        /// This throws synchronously instead of returning a faulted task, so the dispatcher must
        /// survive a throw that happens during the call itself.
        /// </summary>
        public Task HandleAsync(JsonElement payload, IWebMessageService webMessageService) => throw new InvalidOperationException("boom");
    }
}

/// <summary>
/// Records only the window name of each request and ignores the source.
/// </summary>
internal sealed class FakeBringToFront : IBringToFrontService
{
    public List<string> Windows { get; } = [];

    public void BringToFront(string windowName, string source) => this.Windows.Add(windowName);
}
