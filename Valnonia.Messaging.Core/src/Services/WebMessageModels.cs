/*
 * Record types that serialise to the messages posted to the page. JsonPropertyName maps each
 * property to its lower-camel JSON name, such as type or idleTimeInMs.
 */
using System.Text.Json.Serialization;

namespace Valnonia.Messaging.Core.Services
{
    /// <summary>
    /// Messages the app posts to the page.
    /// </summary>
    public static class WebMessageModels
    {
        public record TriggerCollectLogsWebViewMessage([property: JsonPropertyName("type")] string Type);

        public record ActivityWebViewMessage(
            [property: JsonPropertyName("type")] string Type,
            [property: JsonPropertyName("idleTimeInMs")] uint IdleTimeInMs);
    }
}
