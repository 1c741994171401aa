/*
 * Turns an "unregister-phone-number-services" payload into a protocol list with
 * PhoneNumberProtocolPayloadParser and hands that list to the protocol handler service to
 * unregister. An empty list only logs a warning. Any exception from parsing or unregistering is
 * logged and swallowed, so the handler returns a completed task instead of throwing.
 */
using System.Text.Json;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Core.Api.Handlers;

/// <summary>
/// Handles "unregister-phone-number-services": reads the same protocols array as
/// "register-phone-number-services" and stops handling those schemes.
/// </summary>
public class UnregisterPhoneNumberServicesHandler : IApiHandler
{
    private static readonly ILogger Logger = Log.ForContext<UnregisterPhoneNumberServicesHandler>();
    private readonly IProtocolHandlerService protocolHandlerService;

    public UnregisterPhoneNumberServicesHandler(IProtocolHandlerService protocolHandlerService)
    {
        this.protocolHandlerService = protocolHandlerService;
    }

    public string MessageType => "unregister-phone-number-services";

    public Task HandleAsync(JsonElement payload, IWebMessageService webMessageService)
    {
        try
        {
            var protocols = PhoneNumberProtocolPayloadParser.Parse(payload);
            // Returning early here means the service is never called with an empty list.
            if (protocols.Count == 0)
            {
                Logger.Warning("unregister-phone-number-services received without any recognised protocols.");
                return Task.CompletedTask;
            }

            this.protocolHandlerService.UnregisterPhoneNumberServices(protocols);
            Logger.Information("Unregistered phone number services for {Count} protocol(s).", protocols.Count);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "failed to unregister phone number services.");
        }

        return Task.CompletedTask;
    }
}
