namespace Valnonia.Messaging.Enums
{
    public static class PhoneNumberProtocolExtensions
    {
        /// <summary>
        /// Maps scheme names ("tel", "sms", any case) to protocols; unknown or blank names are
        /// dropped and repeats kept once.
        /// </summary>
        public static IReadOnlyList<PhoneNumberProtocol> ParseSchemes(IEnumerable<string?> schemes)
        {
            var protocols = new List<PhoneNumberProtocol>();
            foreach (var scheme in schemes)
            {
                PhoneNumberProtocol? protocol = scheme?.Trim().ToLowerInvariant() switch
                {
                    "tel" => PhoneNumberProtocol.Tel,
                    "sms" => PhoneNumberProtocol.Sms,
                    _ => null
                };

                if (protocol is PhoneNumberProtocol p && !protocols.Contains(p))
                {
                    protocols.Add(p);
                }
            }

            return protocols;
        }

        public static string GetScheme(this PhoneNumberProtocol protocol) =>
            protocol == PhoneNumberProtocol.Sms ? "sms" : "tel";
    }
}
