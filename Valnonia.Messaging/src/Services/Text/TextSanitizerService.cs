using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Valnonia.Messaging.Services.Text
{
    /// <summary>
    /// The service responsible for sanitizing text content (escaping XSS/injection vectors).
    /// </summary>
    public class TextSanitizerService : ITextSanitizerService
    {
        // Dictionary of malicious HTML/JS patterns and their escaped replacements (case-insensitive).
        private static readonly Dictionary<string, string> InjectionPatterns = new(StringComparer.OrdinalIgnoreCase)
        {
            { "<script", "[script" },
            { "javascript:", "[blocked_javascript]:" },
            { "onload=", "[blocked_onload]=" },
            { "onerror=", "[blocked_onerror]=" },
            // The whole opening tag, attributes included; a bare "<iframe>" is replaced the same way.
            { @"<iframe\b[^>]*>", "[blocked_iframe]" }
        };

        // Regular expressions for matching different types of list prefixes at the start of a line.
        private static readonly Regex NumberedListRegex = new Regex(@"^\d+\.\s", RegexOptions.Compiled);
        private static readonly Regex UnorderedListRegex = new Regex(@"^[\*\-\+]\s", RegexOptions.Compiled);

        /// <summary>
        /// Sanitizes the input string by respecting list formats (numbered and unordered
        /// lists) while safely stripping unordered markers as per environment restrictions, then
        /// escaping HTML and JavaScript injection vectors.
        /// </summary>
        public string Sanitize(string inputText)
        {
            if (string.IsNullOrEmpty(inputText))
            {
                return string.Empty;
            }

            var resultLines = new List<string>();

            using (var reader = new StringReader(inputText))
            {
                string? line;
                while ((line = reader.ReadLine()) != null)
                {
                    var trimmedStart = line.TrimStart();
                    // Numbered items such as "1. text" are kept as they are; indentation is
                    // ignored for matching.
                    if (NumberedListRegex.IsMatch(trimmedStart))
                    {
                        // Keep the original line perfectly, ensure the user's lists are kept alive
                        resultLines.Add(line);
                    }
                    else if (UnorderedListRegex.IsMatch(trimmedStart))
                    {
                        // Strip the unordered bullets (*, -, +) but keep the text
                        var strippedLine = line.Substring(0, line.Length - trimmedStart.Length) + UnorderedListRegex.Replace(trimmedStart, string.Empty, 1);
                        resultLines.Add(strippedLine);
                    }
                    else
                    {
                        resultLines.Add(line);
                    }
                }
            }

            // ReadLine accepts \r\n, \n or \r, and lines are rejoined with the platform newline,
            // so mixed line endings come out uniform and a trailing newline is dropped.
            var result = string.Join(Environment.NewLine, resultLines);

            // Replace Injection Vectors
            foreach (var replacement in InjectionPatterns)
            {
                // Case-insensitive replace for malicious vectors
                result = Regex.Replace(result, replacement.Key, replacement.Value, RegexOptions.IgnoreCase);
            }

            return result;
        }
    }
}
