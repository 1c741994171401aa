/*
 * ProcessArgs normalizes command-line arguments and passes the first phone or valnonia link to the
 * matching send method. A send method forwards at once when the bridge is ready and caches the URI
 * otherwise; phone links also need at least one registered phone protocol. NotifyBridgeAvailable
 * flushes cached valnonia links and RegisterPhoneNumberServices flushes cached phone links, each
 * only if the bridge is ready at that moment. Both link kinds share one bridge field, so whichever
 * method set it last decides where both go.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Enums;

namespace Valnonia.Messaging.Core.Services;

/// <summary>
/// Forwards valnonia, tel and sms links to the bridge. Each kind keeps at most one cached URI, and a
/// newer URI overwrites an older one until the bridge can take it.
/// </summary>
public class ProtocolHandlerService : IProtocolHandlerService
{
    private static readonly ILogger Logger = Log.ForContext<ProtocolHandlerService>();

    string? cachedUri = null;
    string? cachedPhoneNumberUri = null;
    IManaSSFBridge? bridge = null;
    /// <summary>
    /// Because this is a set, registering the same protocol twice counts once, and a single removal
    /// clears it.
    /// </summary>
    readonly HashSet<PhoneNumberProtocol> registeredPhoneNumberProtocols = new();

    public void ProcessArgs(string[] args)
    {
        if (args is null || args.Length == 0)
        {
            return;
        }

        foreach (var candidate in args)
        {
            if (string.IsNullOrWhiteSpace(candidate))
            {
                continue;
            }

            var normalized = candidate.Trim();
            normalized = Regex.Replace(normalized, @"^(tel|sms)://", "$1:", RegexOptions.IgnoreCase);

            // Only the first matching argument is handled, and the rest are ignored. Phone links
            // are checked before valnonia links.
            if (IsPhoneNumberProtocol(normalized))
            {
                Logger.Information("received phone number protocol URI: {Uri}", normalized);
                // The send task is discarded, so this method returns without waiting for the
                // bridge.
                _ = SendPhoneNumberAsync(normalized);
                return;
            }

            if (IsProtocol(normalized))
            {
                Logger.Information("received protocol URI: {Uri}", normalized);
                _ = SendProtocolAsync(normalized);
                return;
            }
        }
    }

    /// <summary>
    /// The bridge is stored even when it is null or not ready, and later sends then cache. The
    /// cached URI is cleared after one attempt whether or not it threw. The catch sees only
    /// exceptions thrown before the task comes back, because that task is not awaited.
    /// </summary>
    public void NotifyBridgeAvailable(IManaSSFBridge bridge)
    {
        this.bridge = bridge;
        if (bridge == null || !bridge.IsClientReady)
        {
            return;
        }

        if (!string.IsNullOrWhiteSpace(cachedUri))
        {
            try
            {
                Logger.Information("forwarding cached URI to ManaSSFBridge: {CachedUri}", cachedUri);
                bridge.SendProtocol(cachedUri);
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, "failed to forward cached URI to ManaSSFBridge: {CachedUri}", cachedUri);
            }
            cachedUri = null;
        }
    }

    /// <summary>
    /// Returns the bridge's own task when the bridge is ready. Otherwise it caches the URI,
    /// replacing any earlier one, and returns a completed task.
    /// </summary>
    public Task SendProtocolAsync(string uri)
    {
        try
        {
            if (bridge == null || !bridge.IsClientReady)
            {
                Logger.Information("Bridge not available or client not ready, caching URI: {Uri}", uri);
                cachedUri = uri;
                return Task.CompletedTask;
            }

            return bridge.SendProtocol(uri);
        }
        catch (Exception ex)
        {
            Logger.Warning(ex, "failed to forward protocol URI to ManaSSFBridge: {Uri}", uri);
            cachedUri = uri;
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Overwrites any cached valnonia URI. The URI is sent on the next NotifyBridgeAvailable call
    /// that has a ready bridge.
    /// </summary>
    public void CacheForRetry(string uri)
    {
        Logger.Information("Caching protocol URI for later retry: {Uri}", uri);
        cachedUri = uri;
    }

    public Task SendPhoneNumberAsync(string uri)
    {
        try
        {
            // Any registered phone protocol is enough, because the URI's scheme is not checked
            // against the set. An sms link is therefore forwarded while only tel is registered.
            if (bridge == null || !bridge.IsClientReady || !HasRegisteredPhoneNumberServices)
            {
                Logger.Information("Phone number services not ready, caching URI: {Uri}", uri);
                cachedPhoneNumberUri = uri;
                return Task.CompletedTask;
            }

            return bridge.SendPhoneNumber(uri);
        }
        catch (Exception ex)
        {
            Logger.Warning(ex, "failed to forward phone number URI to ManaSSFBridge: {Uri}", uri);
            cachedPhoneNumberUri = uri;
            return Task.CompletedTask;
        }
    }

    public void CachePhoneNumberForRetry(string uri)
    {
        Logger.Information("Caching phone number URI for later retry: {Uri}", uri);
        cachedPhoneNumberUri = uri;
    }

    public void RegisterPhoneNumberServices(IManaSSFBridge bridge, IEnumerable<PhoneNumberProtocol> protocols)
    {
        // This replaces the bridge held for valnonia links as well.
        this.bridge = bridge;
        // A null list counts as empty. The bridge is still replaced, and a cached phone URI is
        // still flushed if the bridge is ready.
        foreach (var protocol in protocols ?? Enumerable.Empty<PhoneNumberProtocol>())
        {
            registeredPhoneNumberProtocols.Add(protocol);
        }

        var schemes = registeredPhoneNumberProtocols.Select(p => p.GetScheme());
        Logger.Information("Registered phone number services for protocols: {Protocols}.", string.Join(", ", schemes));

        if (bridge == null || !bridge.IsClientReady)
        {
            return;
        }

        if (!string.IsNullOrWhiteSpace(cachedPhoneNumberUri))
        {
            try
            {
                Logger.Information("forwarding cached phone number URI to ManaSSFBridge: {CachedUri}", cachedPhoneNumberUri);
                bridge.SendPhoneNumber(cachedPhoneNumberUri);
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, "failed to forward cached phone number URI to ManaSSFBridge: {CachedUri}", cachedPhoneNumberUri);
            }
            cachedPhoneNumberUri = null;
        }
    }

    public void UnregisterPhoneNumberServices(IEnumerable<PhoneNumberProtocol> protocols)
    {
        // Removing a protocol that was never registered has no effect. Once the set is empty, new
        // phone links are cached instead of sent.
        foreach (var protocol in protocols ?? Enumerable.Empty<PhoneNumberProtocol>())
        {
            registeredPhoneNumberProtocols.Remove(protocol);
        }

        Logger.Information("Unregistered phone number services. Remaining registered protocols: {Protocols}.",
            registeredPhoneNumberProtocols.Count == 0 ? "none" : string.Join(", ", registeredPhoneNumberProtocols.Select(p => p.GetScheme())));
    }

    bool HasRegisteredPhoneNumberServices => registeredPhoneNumberProtocols.Count > 0;

    bool IsProtocol(string uri)
    {
        if (string.IsNullOrWhiteSpace(uri))
            return false;
        return uri.StartsWith("valnonia:", StringComparison.OrdinalIgnoreCase);
    }

    bool IsPhoneNumberProtocol(string uri)
    {
        if (string.IsNullOrWhiteSpace(uri))
        {
            return false;
        }

        return uri.StartsWith("tel:", StringComparison.OrdinalIgnoreCase) || uri.StartsWith("sms:", StringComparison.OrdinalIgnoreCase);
    }
}
