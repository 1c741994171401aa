namespace Valnonia.Messaging.Core.Services;

/// <summary>
/// Snapshot of the pod's server-side version metadata, as exposed by the
/// SBE's <c>/apps/client2/version</c> endpoint.
/// </summary>
public sealed class ServerVersionInfo
{
    /// <summary>SBE version as reported by the server, e.g. <c>20260302.3.9</c>.</summary>
    public string SbeVersion { get; set; } = string.Empty;

    /// <summary>SBE build number as reported by the server, e.g. <c>2026-03-02_011954_build_number_2901</c>.</summary>
    public string SbeBuildNumber { get; set; } = string.Empty;

    /// <summary>SFE version as reported by the server, e.g. <c>20260302.3.7</c>.</summary>
    public string SfeVersion { get; set; } = string.Empty;
}
