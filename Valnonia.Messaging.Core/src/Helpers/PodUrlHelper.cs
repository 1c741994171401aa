namespace Valnonia.Messaging.Core.Helpers
{
    /// <summary>
    /// Pure helpers for pod URL classification.
    /// </summary>
    public static class PodUrlHelper
    {
        private const string CorporateHost = "corporate.pod.example";

        /// <summary>
        /// Returns true when the URL is absolute and its host is the corporate pod host.
        /// </summary>
        public static bool IsCorporatePod(string? url)
        {
            // Null, empty or blank input is rejected before parsing; relative URLs also fail.
            if (string.IsNullOrWhiteSpace(url)) return false;
            // Only the host is compared, ignoring case, so any scheme, port or path matches.
            return Uri.TryCreate(url, UriKind.Absolute, out var uri)
                   && string.Equals(uri.Host, CorporateHost, StringComparison.OrdinalIgnoreCase);
        }
    }
}
