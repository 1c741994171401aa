/*
 * Decides whether WebView2 may carry on past a server certificate error.
 * OnServerCertificateErrorDetected takes the host from the request URI. If IsWhitelisted matches
 * it against the configured domains, the error action is set to AlwaysAllow. Otherwise the handler
 * only logs and leaves the action unchanged. IsHostWhitelisted exposes the same matching.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Web.WebView2.Core;

namespace Valnonia.Messaging.Services
{
    public class CertificateValidationService
    {
        private static readonly ILogger Logger =
            Serilog.Log.ForContext<CertificateValidationService>();

        private readonly HashSet<string> whitelistedDomains;

        public CertificateValidationService(IEnumerable<string> whitelistedDomains)
        {
            // A null list becomes an empty set, so nothing matches. The comparer is
            // case-insensitive, so entries that differ only in case collapse into one.
            this.whitelistedDomains = new HashSet<string>(
                whitelistedDomains ?? Enumerable.Empty<string>(),
                StringComparer.OrdinalIgnoreCase
            );
        }

        /// <summary>
        /// Checks if a given host or domain is whitelisted.
        /// </summary>
        /// <param name="hostname">The hostname to check.</param>
        /// <returns>True if the host is whitelisted; otherwise, false.</returns>
        public bool IsHostWhitelisted(string hostname) => IsWhitelisted(hostname);

        public void OnServerCertificateErrorDetected(
            object sender,
            CoreWebView2ServerCertificateErrorDetectedEventArgs args
        )
        {
            try
            {
                // A request URI that is not a valid absolute URI throws here. The catch below logs
                // it and leaves the action unchanged.
                var uri = new Uri(args.RequestUri);
                string host = uri.Host;

                if (IsWhitelisted(host))
                {
                    // Only a listed host or one of its subdomains reaches this line.
                    args.Action = CoreWebView2ServerCertificateErrorAction.AlwaysAllow;
                    Logger.Warning(
                        "Certificate validation error ignored for whitelisted domain: {Domain}",
                        host
                    );
                }
                else
                {
                    Logger.Error(
                        "Certificate validation error for domain {Domain}. Navigation blocked.",
                        host
                    );
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error processing certificate validation.");
            }
        }

        private bool IsWhitelisted(string hostname)
        {
            if (string.IsNullOrWhiteSpace(hostname))
                return false;

            // Matches the domain itself or any subdomain of it. With "example.com" listed,
            // "example.com" and "mail.example.com" match, but "badexample.com" does not, because
            // of the leading dot.
            return whitelistedDomains.Any(domain =>
                hostname.Equals(domain, StringComparison.OrdinalIgnoreCase)
                || hostname.EndsWith("." + domain, StringComparison.OrdinalIgnoreCase)
            );
        }
    }
}
