/*
 * Contracts for app settings and their storage. The settings service exposes typed values, some
 * writable, and an OnAppSettingsChanged event. Configuration providers read and write raw values
 * for each SettingSource. The package service reports whether the app is packaged, and the
 * packaged settings service stores typed values by key.
 */
namespace Valnonia.Messaging.Core.Interfaces
{
    public interface IAppSettingsService
    {
        string PodUrl { get; }
        void SetPodUrl(string podUrl);
        /// <summary>
        /// Unlike SetPodUrl, this method takes the SettingSource as well as the URL.
        /// </summary>
        void SetPodUrlFromSource(string podUrl, SettingSource source);
        SettingSource? GetSettingSource(string settingName);
        bool IsDevToolsEnabled { get; }
        bool IsPodUrlEditable { get; }
        bool IsMicrophoneEnabled { get; }
        bool IsCameraEnabled { get; }
        bool IsGeolocationEnabled { get; }
        string LoggingLevel { get; }
        string? ProxyPacUrl { get; }
        IReadOnlyList<string>? WhitelistUrl { get; }
        string NotificationStyle { get; }
        /// <summary>
        /// These two are settable: UpdateScreenSettingsHandler writes a NotificationCorner name
        /// such as "TopRight" and a 1-based screen number as text.
        /// </summary>
        string NotificationPosition { get; set; }
        string NotificationDisplay { get; set; }
        IReadOnlyList<string> CertificateWhitelist { get; }
        bool LaunchOnStartup { get; set; }
        bool FlashNotificationInTaskbar { get; set; }
        bool MinimizeOnClose { get; set; }
        bool AlwaysOnTop { get; set; }
        bool IsHardwareAccelerationEnabled { get; set; }
        bool UseClient2Daily { get; set; }
        string Language { get; set; }
        event Action<string>? OnAppSettingsChanged;
    }

    /// <summary>
    /// Reads and writes raw setting values in one source (policy, machine, user).
    /// </summary>
    public interface IConfigurationProvider
    {
        object? GetValue(SettingSource source, string key, object? defaultValue = null);
        void SetValue(SettingSource source, string key, object value);
    }

    public interface IPackageService
    {
        bool IsPackaged { get; }

        /// <summary>
        /// Throws when the app is not packaged.
        /// </summary>
        string? LocalCachePath { get; }
    }

    public interface IPackagedSettingsService
    {
        /// <summary>
        /// GetObject returns object?, so callers must check the type of a stored value before using
        /// it.
        /// </summary>
        object? GetObject(string key);
        void SetBool(string key, bool value);
        void SetString(string key, string value);
        void SetInt(string key, int value);
    }
}
