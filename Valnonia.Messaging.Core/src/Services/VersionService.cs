/*
 * Queries a pod's server for two version strings over HTTP and fills a ServerVersionInfo with
 * whatever it could read. The public overload passes no handler, so a plain HttpClient is built;
 * the internal one accepts a handler to substitute. Both fetches run one after the other on the
 * same client. Each one logs and swallows its own request and parse failures, so a failing
 * endpoint leaves its fields unset while the other can still fill in.
 */
using System.Net.Http;
using System.Text.Json;

namespace Valnonia.Messaging.Core.Services;

public static class VersionService
{
    private static readonly Serilog.ILogger Logger = Serilog.Log.ForContext(typeof(VersionService));

    public static Task<ServerVersionInfo> FetchVersionInfoAsync(string podUrl, CancellationToken cancellationToken = default)
    {
        return FetchVersionInfoAsync(podUrl, null, cancellationToken);
    }

    /// <summary>
    /// An empty, malformed or file URL returns the empty info object without making any request.
    /// </summary>
    internal static async Task<ServerVersionInfo> FetchVersionInfoAsync(
        string podUrl,
        HttpMessageHandler? handler,
        CancellationToken cancellationToken)
    {
        var info = new ServerVersionInfo();

        if (string.IsNullOrWhiteSpace(podUrl))
        {
            Logger.Warning("VersionService: No pod URL provided, skipping server version fetch.");
            return info;
        }

        Uri baseUri;
        try
        {
            baseUri = new Uri(podUrl);
        }
        catch (UriFormatException ex)
        {
            Logger.Error(ex, "VersionService: Invalid pod URL '{PodUrl}'.", podUrl);
            return info;
        }

        if (baseUri.Scheme == Uri.UriSchemeFile)
        {
            return info;
        }

        // Both requests share a 15-second client timeout; disposeHandler false leaves a supplied
        // handler usable after this client is disposed.
        using var httpClient = handler == null
            ? new HttpClient { Timeout = TimeSpan.FromSeconds(15) }
            : new HttpClient(handler, disposeHandler: false) { Timeout = TimeSpan.FromSeconds(15) };

        await FetchSbeVersionAsync(httpClient, baseUri, info, cancellationToken);
        await FetchSfeVersionAsync(httpClient, baseUri, info, cancellationToken);

        return info;
    }

    /// <summary>
    /// The leading slash in the relative path resolves against the host root, so any path in the
    /// pod URL is dropped and only scheme, host and port carry over. Only HttpRequestException,
    /// TaskCanceledException and JsonException are caught; an HttpClient timeout surfaces as
    /// TaskCanceledException.
    /// </summary>
    private static async Task FetchSbeVersionAsync(
        HttpClient httpClient,
        Uri baseUri,
        ServerVersionInfo info,
        CancellationToken cancellationToken)
    {
        // SBE version (Spring Boot actuator advanced info uses hyphenated keys)
        var sbeUrl = new Uri(baseUri, "/webcontroller/HealthCheck/version/advanced");
        Logger.Information("VersionService: Fetching SBE version from {Url}", sbeUrl);
        try
        {
            var response = await httpClient.GetAsync(sbeUrl, cancellationToken);
            response.EnsureSuccessStatusCode();
            var json = await response.Content.ReadAsStringAsync(cancellationToken);
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            // Expects a non-empty array and reads only its first element; any other shape leaves
            // both SBE fields unchanged.
            if (root.ValueKind == JsonValueKind.Array && root.GetArrayLength() > 0)
            {
                var first = root[0];
                if (first.TryGetProperty("Implementation-Version", out var versionElement))
                {
                    // A JSON null becomes an empty string rather than null.
                    info.SbeVersion = versionElement.GetString() ?? string.Empty;
                }

                if (first.TryGetProperty("Implementation-Build", out var buildElement))
                {
                    info.SbeBuildNumber = buildElement.GetString() ?? string.Empty;
                }
            }

            // Logged even when nothing was read, so the values shown are whatever the object
            // already held.
            Logger.Information("VersionService: SBE version retrieved: {Version} ({Build})", info.SbeVersion, info.SbeBuildNumber);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException)
        {
            Logger.Error(ex, "VersionService: Failed to fetch SBE version from {Url}.", sbeUrl);
        }
    }

    private static async Task FetchSfeVersionAsync(
        HttpClient httpClient,
        Uri baseUri,
        ServerVersionInfo info,
        CancellationToken cancellationToken)
    {
        // SFE version
        var sfeUrl = new Uri(baseUri, "/apps/client2/info");
        Logger.Information("VersionService: Fetching SFE version from {Url}", sfeUrl);
        try
        {
            var response = await httpClient.GetAsync(sfeUrl, cancellationToken);
            response.EnsureSuccessStatusCode();
            var json = await response.Content.ReadAsStringAsync(cancellationToken);
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            // A body without "artifact" leaves SfeVersion unchanged.
            if (root.TryGetProperty("artifact", out var artifactElement))
            {
                var artifact = artifactElement.GetString() ?? string.Empty;
                // Example: "sfe-lite-4.2.0" becomes "4.2.0", with the prefix matched ignoring
                // case; an artifact without the prefix is stored whole.
                if (artifact.StartsWith("sfe-lite-", StringComparison.OrdinalIgnoreCase))
                {
                    artifact = artifact["sfe-lite-".Length..];
                }

                info.SfeVersion = artifact;
            }

            Logger.Information("VersionService: SFE version retrieved: {Version}", info.SfeVersion);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException)
        {
            Logger.Error(ex, "VersionService: Failed to fetch SFE version from {Url}.", sfeUrl);
        }
    }
}
