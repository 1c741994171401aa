using System.Text.Json;
using System.Text.Json.Serialization;

namespace Valnonia.Messaging.Core.Helpers
{
    /// <summary>
    /// Reads any JSON value into a string field: numbers and booleans as their text, objects and
    /// arrays as their raw JSON, null as null, so a page sending the wrong kind does not fail the
    /// whole message.
    /// </summary>
    public class SafeStringConverter : JsonConverter<string>
    {
        public override bool HandleNull => true;

        public override string? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            switch (reader.TokenType)
            {
                case JsonTokenType.Null:
                    return null;
                case JsonTokenType.String:
                    return reader.GetString();
                default:
                    using (var document = JsonDocument.ParseValue(ref reader))
                    {
                        return document.RootElement.GetRawText();
                    }
            }
        }

        public override void Write(Utf8JsonWriter writer, string? value, JsonSerializerOptions options)
        {
            if (value is null)
            {
                writer.WriteNullValue();
            }
            else
            {
                writer.WriteStringValue(value);
            }
        }
    }
}
