/*
 * Badge count and presence status, each settable and each with a change event, plus a localization
 * manager that sets the culture and looks up strings by key.
 */
using Valnonia.Messaging.Enums;

namespace Valnonia.Messaging.Core.Interfaces
{
    public interface IBadgeService
    {
        int CurrentCount { get; set; }
        event Action<int>? BadgeChanged;
    }

    public interface IPresenceService
    {
        PresenceCategory CurrentStatus { get; set; }
        void SetPresence(PresenceCategory newStatus);
        event Action<PresenceCategory>? PresenceChanged;
    }

    public interface ILocalizationManager
    {
        void SetCulture(string cultureName);
        string GetString(string key);
    }
}
