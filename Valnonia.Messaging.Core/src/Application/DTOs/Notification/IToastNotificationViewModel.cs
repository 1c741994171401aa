using System.Text.Json;
using System.Text.Json.Serialization;

namespace Valnonia.Messaging.Core.Application.DTOs.Notification
{
    /// <summary>
    /// A toast sent by the page. JSON reads it as a ToastNotificationViewModel; the callbacks are set
    /// by the app and never serialized.
    /// </summary>
    [JsonConverter(typeof(ToastNotificationViewModelConverter))]
    public interface IToastNotificationViewModel
    {
        int Id { get; }
        string? Title { get; }
        string? Body { get; }
        string? Icon { get; }
        string? Tag { get; }
        string? Theme { get; }
        bool HasReply { get; }
        bool? Sticky { get; }
        bool? Flash { get; }
        int? DisplayTime { get; }

        /// <summary>
        /// Opaque page data, returned to the page with the click.
        /// </summary>
        object? Data { get; }

        [JsonIgnore]
        Action<string>? OnReply { get; set; }

        [JsonIgnore]
        Action? OnClickAction { get; set; }
    }

    public class ToastNotificationViewModel : IToastNotificationViewModel
    {
        public int Id { get; set; }
        public string? Title { get; set; }
        public string? Body { get; set; }
        public string? Icon { get; set; }
        public string? Tag { get; set; }
        public string? Theme { get; set; }
        public bool HasReply { get; set; }
        public bool? Sticky { get; set; }
        public bool? Flash { get; set; }
        public int? DisplayTime { get; set; }
        public object? Data { get; set; }

        [JsonIgnore]
        public Action<string>? OnReply { get; set; }

        [JsonIgnore]
        public Action? OnClickAction { get; set; }
    }

    /// <summary>
    /// Reads and writes the interface as its concrete class; the attribute is not inherited, so the
    /// class itself uses the default contract.
    /// </summary>
    public class ToastNotificationViewModelConverter : JsonConverter<IToastNotificationViewModel>
    {
        public override IToastNotificationViewModel? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            return JsonSerializer.Deserialize<ToastNotificationViewModel>(ref reader, options);
        }

        public override void Write(Utf8JsonWriter writer, IToastNotificationViewModel value, JsonSerializerOptions options)
        {
            JsonSerializer.Serialize(writer, value, value.GetType(), options);
        }
    }
}
