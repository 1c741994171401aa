/*
 * Handles "register-phone-number-services" by turning the payload's "protocols" array into a list
 * of phone number protocols. That list is registered first with the protocol registration service
 * and then, together with the bridge, with the protocol handler service. An empty list stops the
 * handler before either registration, and any exception is logged rather than passed to the
 * caller.
 */
using System.Text.Json;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Enums;

namespace Valnonia.Messaging.Core.Api.Handlers;

public class RegisterPhoneNumberServicesHandler : IApiHandler
{
    private static readonly ILogger Logger = Log.ForContext<RegisterPhoneNumberServicesHandler>();
    private readonly IManaSSFBridge bridge;
    private readonly IProtocolHandlerService protocolHandlerService;
    private readonly IProtocolRegistrationService protocolRegistrationService;

    public RegisterPhoneNumberServicesHandler(
        IManaSSFBridge bridge,
        IProtocolHandlerService protocolHandlerService,
        IProtocolRegistrationService protocolRegistrationService)
    {
        this.bridge = bridge;
        this.protocolHandlerService = protocolHandlerService;
        this.protocolRegistrationService = protocolRegistrationService;
    }

    public string MessageType => "register-phone-number-services";

    public Task HandleAsync(JsonElement payload, IWebMessageService webMessageService)
    {
        try
        {
            var protocols = PhoneNumberProtocolPayloadParser.Parse(payload);
            // An empty result only logs a warning, for example from a payload with no "protocols"
            // array or with only non-string entries.
            if (protocols.Count == 0)
            {
                Logger.Warning("register-phone-number-services received without any recognised protocols.");
                return Task.CompletedTask;
            }

            // Both services receive the same list, and the handler service is called second.
            this.protocolRegistrationService.RegisterPhoneNumberProtocols(protocols);
            this.protocolHandlerService.RegisterPhoneNumberServices(this.bridge, protocols);
            Logger.Information("Registered phone number services for {Count} protocol(s).", protocols.Count);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "failed to register phone number services.");
        }

        return Task.CompletedTask;
    }
}

/// <summary>
/// Reads the optional <c>protocols</c> array from a <c>register-phone-number-services</c> payload
/// into a <see cref="PhoneNumberProtocol"/> list. Entries that are not strings are ignored.
/// </summary>
internal static class PhoneNumberProtocolPayloadParser
{
    /// <summary>
    /// Missing input yields an empty scheme list rather than an error: a payload that is not an
    /// object, lacks "protocols" or holds a non-array there skips the loop entirely.
    /// </summary>
    public static IReadOnlyList<PhoneNumberProtocol> Parse(JsonElement payload)
    {
        var schemes = new List<string>();

        if (payload.ValueKind == JsonValueKind.Object && payload.TryGetProperty("protocols", out var protocolsArray) && protocolsArray.ValueKind == JsonValueKind.Array)
        {
            foreach (var element in protocolsArray.EnumerateArray())
            {
                // For example, ["tel", 5, null, "sip"] collects "tel" and "sip" before they are
                // handed to ParseSchemes.
                if (element.ValueKind == JsonValueKind.String)
                {
                    schemes.Add(element.GetString());
                }
            }
        }

        return PhoneNumberProtocolExtensions.ParseSchemes(schemes);
    }
}
