/*
 * Defines the shape of a call notification read from the page's JSON, and the class that
 * System.Text.Json fills. Each property carries the same camelCase JsonPropertyName on the
 * interface and on the class, so reading and writing use those names. The call-notification
 * manager deserializes a payload into CallNotificationViewModel and then sets
 * sendCallNotificationCallback itself. JsonIgnore keeps that callback out of JSON. Nullable
 * members stay null when the page leaves them out.
 */
using System.Text.Json.Serialization;

namespace Valnonia.Messaging.Core.Application.DTOs.Notification
{
    /// <summary>
    /// A call notification sent by the page. Names are written camelCase, so the page gets the same
    /// fields back with the callback.
    /// </summary>
    public interface ICallNotificationViewModel
    {
        /// <summary>
        /// Id and IsExternal are not nullable, so a missing field reads as 0 or false rather than
        /// null.
        /// </summary>
        [JsonPropertyName("id")] int Id { get; }
        [JsonPropertyName("theme")] string Theme { get; }
        [JsonPropertyName("isExternal")] bool IsExternal { get; }
        /// <summary>
        /// The optional flags are bool?, so a flag the page did not send (null) can be told apart
        /// from an explicit false.
        /// </summary>
        [JsonPropertyName("isFederatedEnabled")] bool? IsFederatedEnabled { get; }
        [JsonPropertyName("flash")] bool? Flash { get; }
        [JsonPropertyName("callType")] string? CallType { get; }
        [JsonPropertyName("sticky")] bool? Sticky { get; }
        [JsonPropertyName("shouldDisplayBadge")] bool? ShouldDisplayBadge { get; }
        [JsonPropertyName("isPhone")] bool? IsPhone { get; }
        [JsonPropertyName("title")] string? Title { get; }
        [JsonPropertyName("primaryText")] string? PrimaryText { get; }
        [JsonPropertyName("secondaryText")] string? SecondaryText { get; }
        [JsonPropertyName("callerName")] string? CallerName { get; }
        [JsonPropertyName("callerNumber")] string? CallerNumber { get; }
        [JsonPropertyName("company")] string? Company { get; }
        [JsonPropertyName("companyIconUrl")] string? CompanyIconUrl { get; }
        [JsonPropertyName("federationCallTypeText")] string? FederationCallTypeText { get; }
        [JsonPropertyName("acceptButtonText")] string? AcceptButtonText { get; }
        [JsonPropertyName("rejectButtonText")] string? RejectButtonText { get; }
        [JsonPropertyName("icon")] string? Icon { get; }
        [JsonPropertyName("profilePlaceHolderText")] string? ProfilePlaceHolderText { get; }
        /// <summary>
        /// A null DisplayTime means the page gave no display time.
        /// </summary>
        [JsonPropertyName("displayTime")] int? DisplayTime { get; }

        /// <summary>
        /// Set by the app; reports the user's action ("notification-accept", "notification-reject",
        /// "notification-clicked") to the page.
        /// </summary>
        [JsonIgnore]
        Action<string>? sendCallNotificationCallback { get; set; }
    }

    /// <summary>
    /// The attributes are repeated here because System.Text.Json reads attributes from the class's
    /// own properties, not from the interface. Without them, the default case-sensitive read would
    /// not match "id" to Id, and the fields would keep their defaults.
    /// </summary>
    public class CallNotificationViewModel : ICallNotificationViewModel
    {
        [JsonPropertyName("id")] public int Id { get; set; }
        /// <summary>
        /// Theme falls back to "light" when the payload has no theme, but an explicit JSON null
        /// still overwrites it with null.
        /// </summary>
        [JsonPropertyName("theme")] public string Theme { get; set; } = "light";
        [JsonPropertyName("isExternal")] public bool IsExternal { get; set; }
        [JsonPropertyName("isFederatedEnabled")] public bool? IsFederatedEnabled { get; set; }
        [JsonPropertyName("flash")] public bool? Flash { get; set; }
        [JsonPropertyName("callType")] public string? CallType { get; set; }
        [JsonPropertyName("sticky")] public bool? Sticky { get; set; }
        [JsonPropertyName("shouldDisplayBadge")] public bool? ShouldDisplayBadge { get; set; }
        [JsonPropertyName("isPhone")] public bool? IsPhone { get; set; }
        [JsonPropertyName("title")] public string? Title { get; set; }
        [JsonPropertyName("primaryText")] public string? PrimaryText { get; set; }
        [JsonPropertyName("secondaryText")] public string? SecondaryText { get; set; }
        [JsonPropertyName("callerName")] public string? CallerName { get; set; }
        [JsonPropertyName("callerNumber")] public string? CallerNumber { get; set; }
        [JsonPropertyName("company")] public string? Company { get; set; }
        [JsonPropertyName("companyIconUrl")] public string? CompanyIconUrl { get; set; }
        [JsonPropertyName("federationCallTypeText")] public string? FederationCallTypeText { get; set; }
        [JsonPropertyName("acceptButtonText")] public string? AcceptButtonText { get; set; }
        [JsonPropertyName("rejectButtonText")] public string? RejectButtonText { get; set; }
        [JsonPropertyName("icon")] public string? Icon { get; set; }
        [JsonPropertyName("profilePlaceHolderText")] public string? ProfilePlaceHolderText { get; set; }
        [JsonPropertyName("displayTime")] public int? DisplayTime { get; set; }

        /// <summary>
        /// JsonIgnore keeps the delegate out of JSON, so serializing the view model back to the
        /// page sends only the data fields.
        /// </summary>
        [JsonIgnore]
        public Action<string>? sendCallNotificationCallback { get; set; }
    }
}
