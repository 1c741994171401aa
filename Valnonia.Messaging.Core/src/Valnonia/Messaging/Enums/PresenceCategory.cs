/*
 * Presence states, each with a JSON name and a display text in Description. Several states share a
 * text; for example, DoNotDisturb and Busy both read busy.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace Valnonia.Messaging.Enums
{
    /// <summary>
    /// Values follow declaration order, from Online 0 through NoPresence 12, so inserting or
    /// reordering members changes the numbers of later members.
    /// </summary>
    public enum PresenceCategory
    {
        [JsonPropertyName("ONLINE"), Description("available")]
        Online,

        [JsonPropertyName("OFFLINE"), Description("offline")]
        Offline,

        [JsonPropertyName("AWAY"), Description("Be right back")]
        Away,

        [JsonPropertyName("DO_NOT_DISTURB"), Description("busy")]
        DoNotDisturb,

        [JsonPropertyName("BUSY"), Description("busy")]
        Busy,

        [JsonPropertyName("ON_THE_PHONE"), Description("in a meeting")]
        OnThePhone,

        [JsonPropertyName("AVAILABLE"), Description("available")]
        Available,

        [JsonPropertyName("OUT_OF_OFFICE"), Description("out of office")]
        OutOfOffice,

        [JsonPropertyName("IN_A_MEETING"), Description("in a meeting")]
        InAMeeting,

        [JsonPropertyName("BE_RIGHT_BACK"), Description("Be right back")]
        BeRightBack,

        [JsonPropertyName("OFF_WORK"), Description("offline")]
        OffWork,

        /// <summary>
        /// StatusWithDuration shows the same display text as OutOfOffice.
        /// </summary>
        [JsonPropertyName("STATUS_WITH_DURATION"), Description("out of office")]
        StatusWithDuration,

        [JsonPropertyName("NO_PRESENCE"), Description("offline")]
        NoPresence
    }
}
