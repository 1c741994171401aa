/*
 * Holds one analytics event for JSON, with each property mapped to the snake_case name given in
 * its attribute.
 */
using System.Text.Json.Serialization;

namespace Valnonia.Messaging.Core.Interfaces
{
    /// <summary>
    /// A single behavioral analytics event.
    /// </summary>
    public class AnalyticsEvent
    {
        [JsonPropertyName("action_result")]
        public string? ActionResult { get; set; }
        [JsonPropertyName("element")]
        public string Element { get; set; } = string.Empty;
        [JsonPropertyName("action_type")]
        public string ActionType { get; set; } = string.Empty;

        /// <summary>
        /// Free-form extra values, which start empty rather than null.
        /// </summary>
        [JsonPropertyName("extra_data")]
        public Dictionary<string, object> ExtraData { get; set; } = new();
    }
}
