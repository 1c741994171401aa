/*
 * Checks how start-up and activation links reach the page through ProtocolHandlerService, and how
 * presence moves between the app and the page through PresenceService. A general link is sent at
 * once to a known, ready bridge. Otherwise it is cached until a RegisterProtocolHandler message
 * arrives while the client is ready. Phone links (tel, sms) are cached until the page registers
 * their scheme. All tests share one recording bridge and one protocol service, and they set
 * IsClientReady to choose the path.
 */
using System.Text.Json;
using Valnonia.Messaging.Core.Api.Handlers;
using Valnonia.Messaging.Core.Services;
using Valnonia.Messaging.Enums;

namespace Valnonia.Messaging.Core.Tests;

public class ProtocolAndPresenceTests
{
    private readonly RecordingBridge bridge = new();
    private readonly ProtocolHandlerService protocols = new();
    private readonly ProtocolRegistration registration = new();

    private static JsonElement Json(string json) => JsonDocument.Parse(json).RootElement;

    /// <summary>
    /// Each call gets a fresh page, because only the bridge and the registration recorder are
    /// inspected.
    /// </summary>
    private Task RegisterPhoneServices(string payload) =>
        new RegisterPhoneNumberServicesHandler(bridge, protocols, registration).HandleAsync(Json(payload), new RecordingPage());

    /// <summary>
    /// The page registers for links; a link from the start-up arguments waits, newest first,
    /// until the client is ready.
    /// </summary>
    [Fact]
    public async Task LinkIsCachedUntilTheClientIsReadyThenSentOnce()
    {
        var register = new RegisterProtocolHandler(bridge, protocols);
        // A later argument list replaces the cached link, so only chat/42 survives. Non-link
        // arguments such as the executable path are skipped, and surrounding spaces are trimmed.
        protocols.ProcessArgs(new[] { "valnonia:chat/1" });
        protocols.ProcessArgs(new[] { "C:\\app.exe", " valnonia://chat/42 " });
        // Registering while the client is not ready sends nothing and keeps the cached link.
        await register.HandleAsync(Json("{}"), new RecordingPage());
        Assert.Empty(bridge.Calls);

        bridge.IsClientReady = true;
        await register.HandleAsync(Json("{}"), new RecordingPage());
        // The second registration finds the cache already empty, so the link goes out exactly
        // once.
        await register.HandleAsync(Json("{}"), new RecordingPage());

        Assert.Equal(new[] { "protocol:valnonia://chat/42" }, bridge.Calls);
    }

    [Fact]
    public void LinkGoesStraightToAReadyClientAndOnlyTheFirstLinkCounts()
    {
        bridge.IsClientReady = true;
        protocols.NotifyBridgeAvailable(bridge);

        // The scheme is matched regardless of case and forwarded as written. The second link in
        // the same argument list is ignored.
        protocols.ProcessArgs(new[] { "VALNONIA:room/1", "valnonia:room/2" });

        Assert.Equal(new[] { "protocol:VALNONIA:room/1" }, bridge.Calls);
    }

    [Fact]
    public async Task PhoneLinkWaitsUntilThePageRegistersPhoneServices()
    {
        bridge.IsClientReady = true;
        protocols.NotifyBridgeAvailable(bridge);
        protocols.ProcessArgs(new[] { "tel://+15551234" });
        Assert.Empty(bridge.Calls);

        // Of this list only tel and SMS register, in that order: fax is unknown, 7 is not a string
        // and the padded tel adds nothing. The registration then flushes the cached tel link.
        await RegisterPhoneServices("{\"protocols\":[\"tel\",\"SMS\",\"fax\",7,\" tel \"]}");

        Assert.Equal(new[] { PhoneNumberProtocol.Tel, PhoneNumberProtocol.Sms }, registration.Phone);
        Assert.Equal(new[] { "phone:tel:+15551234" }, bridge.Calls);

        protocols.ProcessArgs(new[] { "sms:+15550000" });
        Assert.Equal("phone:sms:+15550000", bridge.Calls[^1]);
    }

    [Fact]
    public async Task UnregisteredPhoneServiceCachesItsLinksAgain()
    {
        bridge.IsClientReady = true;
        await RegisterPhoneServices("{\"protocols\":[\"tel\"]}");
        // Unregistering tel puts that scheme back on the caching path.
        await new UnregisterPhoneNumberServicesHandler(protocols).HandleAsync(Json("{\"protocols\":[\"tel\"]}"), new RecordingPage());

        protocols.ProcessArgs(new[] { "tel:+15551234" });
        Assert.Empty(bridge.Calls);

        await RegisterPhoneServices("{\"protocols\":[\"tel\"]}");
        Assert.Equal(new[] { "phone:tel:+15551234" }, bridge.Calls);
    }

    [Theory]
    [InlineData("{}")]
    [InlineData("{\"protocols\":[\"fax\",3]}")]
    [InlineData("[\"tel\"]")]
    public async Task PhoneRegistrationWithoutKnownSchemesRegistersNothing(string payload)
    {
        bridge.IsClientReady = true;
        // The cached phone link must stay unsent when a payload has no usable scheme. One such
        // payload has an array rather than an object at its root.
        protocols.CachePhoneNumberForRetry("tel:1");

        await RegisterPhoneServices(payload);

        Assert.Empty(registration.Phone);
        Assert.Empty(bridge.Calls);
    }

    [Fact]
    public void PresenceChoiceIsDroppedWhileTheClientIsNotReady()
    {
        // Readiness comes from a delegate read at call time; here it always answers false.
        var presence = new PresenceService(bridge, () => false);
        var raised = 0;
        presence.PresenceChanged += _ => raised++;

        presence.SetPresence(PresenceCategory.Busy);

        Assert.Equal(PresenceCategory.NoPresence, presence.CurrentStatus);
        Assert.Equal(0, raised);
        Assert.Empty(bridge.Calls);
    }

    [Fact]
    public void PresenceChoiceIsSentByItsWireNameWhenReady()
    {
        var presence = new PresenceService(bridge, () => true);
        PresenceCategory? raised = null;
        presence.PresenceChanged += p => raised = p;

        // Setting the same status a second time sends nothing more. The enum goes out under its
        // JSON wire name, DO_NOT_DISTURB.
        presence.SetPresence(PresenceCategory.DoNotDisturb);
        presence.SetPresence(PresenceCategory.DoNotDisturb);

        Assert.Equal(PresenceCategory.DoNotDisturb, raised);
        Assert.Equal(new[] { "presence:DO_NOT_DISTURB" }, bridge.Calls);
    }

    /// <summary>
    /// Presence from the page updates the local state (overlay, tray) without echoing it back.
    /// </summary>
    [Theory]
    [InlineData("{}", PresenceCategory.Away)]
    [InlineData("{\"category\":\"SLEEPING\"}", PresenceCategory.Away)]
    public async Task GetMyPresenceUpdatesLocalStatusOnly(string payload, PresenceCategory expected)
    {
        var presence = new PresenceService(bridge, () => true) { CurrentStatus = PresenceCategory.Away };

        await new SetPresenceStatusHandler(presence).HandleAsync(Json(payload), new RecordingPage());

        Assert.Equal(expected, presence.CurrentStatus);
        Assert.Empty(bridge.Calls);
    }

    [Fact]
    public async Task EveryWireNameTheAppSendsIsReadBackFromThePage()
    {
        foreach (var category in Enum.GetValues<PresenceCategory>())
        {
            // Each target starts from a different status (Busy for Away, Away for the others), so
            // every assertion proves that a change happened.
            var presence = new PresenceService(bridge, () => true) { CurrentStatus = category == PresenceCategory.Away ? PresenceCategory.Busy : PresenceCategory.Away };
            var payload = JsonSerializer.Serialize(new { category = category.GetJsonPropertyName() });

            await new SetPresenceStatusHandler(presence).HandleAsync(Json(payload), new RecordingPage());

            Assert.Equal(category, presence.CurrentStatus);
        }
    }
}
