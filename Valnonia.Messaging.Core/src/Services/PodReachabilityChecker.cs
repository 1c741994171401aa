using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Core.Services;

/// <summary>
/// Default <see cref="IPodReachabilityChecker"/>.
/// Probes <c>{pod}/apps/client2/version</c> and treats a successful HTTP
/// round-trip — regardless of status code — as reachable. This sidesteps the
/// need to enumerate Chromium network error codes (which leak as raw numbers
/// like -105, -109, ...) and tolerates WebView2's internal click-jacking
/// defense, which suppresses navigation details for security-sensitive
/// responses.
/// </summary>
public sealed class PodReachabilityChecker : IPodReachabilityChecker, IDisposable
{
    private static readonly ILogger Logger = Log.ForContext<PodReachabilityChecker>();

    private readonly HttpClient httpClient;

    public PodReachabilityChecker(IAppSettingsService appSettingsService)
    {
        // Pod SSL Configuration sets CertificateWhitelist (hosts whose TLS failures
        // are tolerated). WebView2 already applies this host-specific policy to its
        // own connections, so without mirroring it here the overlay would stay stuck
        // when the pod's cert isn't trusted — e.g. a self-signed or private-CA cert.
        var whitelist = appSettingsService.CertificateWhitelist;
        // A "*" entry, or an empty list, keeps default certificate validation here.
        if (whitelist is { Count: > 0 } && !whitelist.Contains("*"))
        {
            var handler = new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) =>
                    errors == System.Net.Security.SslPolicyErrors.None
                    || (request.RequestUri?.Host is { } host
                        && whitelist.Any(d => string.Equals(d, host, StringComparison.OrdinalIgnoreCase))),
            };

            // A 10 s timeout stops a hung probe from blocking the checker's single-probe guard for
            // long.
            httpClient = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(10) };
            return;
        }

        httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
    }

    public async Task<bool> IsReachableAsync(string podUrl, CancellationToken cancellationToken = default)
    {
        if (!Uri.TryCreate(podUrl, UriKind.Absolute, out var uri))
        {
            return false;
        }

        var versionUrl = $"{uri.Scheme}://{uri.Authority}/apps/client2/version";
        try
        {
            // Reading headers only is enough, since any response counts as reachable.
            using var response = await httpClient.GetAsync(versionUrl, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
            Logger.Information("Pod reachability probe {VersionUrl} responded with {StatusCode}; treating as reachable.", versionUrl, (int)response.StatusCode);
            return true;
        }
        catch (Exception ex)
        {
            Logger.Warning("Pod reachability probe to {VersionUrl} failed: {Message}", versionUrl, ex.Message);
            return false;
        }
    }

    public void Dispose() => httpClient.Dispose();
}
