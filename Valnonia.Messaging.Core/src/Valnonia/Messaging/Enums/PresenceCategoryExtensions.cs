using System.Reflection;
using System.Text.Json.Serialization;

namespace Valnonia.Messaging.Enums
{
    public static class PresenceCategoryExtensions
    {
        /// <summary>
        /// The status string the web side uses, from the member's JsonPropertyName.
        /// </summary>
        public static string GetJsonPropertyName(this PresenceCategory value)
        {
            var member = typeof(PresenceCategory).GetField(value.ToString());
            return member?.GetCustomAttribute<JsonPropertyNameAttribute>()?.Name ?? value.ToString();
        }
    }
}
