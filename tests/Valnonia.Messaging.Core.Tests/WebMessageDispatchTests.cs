using System.Text.Json;
using Valnonia.Messaging.Core.Api;
using Valnonia.Messaging.Core.Api.Handlers;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Core.Services;
using Valnonia.Messaging.Enums;

namespace Valnonia.Messaging.Core.Tests;

public class WebMessageDispatchTests
{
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
        foreach (var message in new[] { """{"type":"nope","payload":{}}""", "not json", """{"payload":{}}""", "[]" })
        {
            await Dispatch(handler, message);
        }

        Assert.Empty(handler.Payloads);
    }

    [Fact]
    public async Task ThrowingHandlerDoesNotStopTheNextMessage()
    {
        var badge = new BadgeService();
        var dispatcher = new WebMessageDispatcher([new ThrowingHandler(), new SetBadgeHandler(badge)]);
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
    public async Task UnregisterPhoneNumberServicesPassesTheParsedProtocols()
    {
        var protocolHandler = new FakeProtocolHandlerService();
        await Dispatch(new UnregisterPhoneNumberServicesHandler(protocolHandler),
            """{"type":"unregister-phone-number-services","payload":{"protocols":["tel","fax","sms"]}}""");
        Assert.Equal([PhoneNumberProtocol.Tel, PhoneNumberProtocol.Sms], protocolHandler.Unregistered);
    }

    [Fact]
    public async Task UpdateScreenSettingsStoresAndPersistsPositionAndDisplay()
    {
        var config = new MemoryConfig();
        var settings = config.Settings();
        await Dispatch(new UpdateScreenSettingsHandler(settings),
            """{"type":"update-screen-settings","payload":{"notificationPosition":"bottomleft","notificationDisplay":2}}""");
        Assert.Equal(("BottomLeft", "2"), (settings.NotificationPosition, settings.NotificationDisplay));
        Assert.Equal("BottomLeft", config.Values[(SettingSource.Hkcu, "NotificationPosition")]);
    }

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

        public Task HandleAsync(JsonElement payload, IWebMessageService webMessageService) => throw new InvalidOperationException("boom");
    }

    private sealed class FakeProtocolHandlerService : IProtocolHandlerService
    {
        public List<PhoneNumberProtocol> Unregistered { get; } = [];

        public void UnregisterPhoneNumberServices(IEnumerable<PhoneNumberProtocol> protocols) => this.Unregistered.AddRange(protocols);
        public void ProcessArgs(string[] args) { }
        public void NotifyBridgeAvailable(IManaSSFBridge bridge) { }
        public void RegisterPhoneNumberServices(IManaSSFBridge bridge, IEnumerable<PhoneNumberProtocol> protocols) { }
        public void CacheForRetry(string uri) { }
        public void CachePhoneNumberForRetry(string uri) { }
    }
}

internal sealed class FakeBringToFront : IBringToFrontService
{
    public List<string> Windows { get; } = [];

    public void BringToFront(string windowName, string source) => this.Windows.Add(windowName);
}
