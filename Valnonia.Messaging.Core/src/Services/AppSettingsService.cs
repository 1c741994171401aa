/*
 * Loads application settings from several configuration stores at construction, holds them in
 * properties, and writes user changes back. Every read goes through GetSetting, which walks the
 * stores in a fixed priority order and reports which store supplied the value. LoadAllSettings
 * records those sources in settingSources under the property name, and GetSettingSource answers
 * from that map. Editable properties route their setters through UpdateSetting, which saves via
 * SaveSetting and raises OnAppSettingsChanged. Read-only properties change only when
 * LoadAllSettings runs again through Refresh, and GetSettingsForLogging re-reads the stores
 * instead of reporting in-memory values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Core.Services;

public class AppSettingsService : IAppSettingsService
{
    private static readonly ILogger Logger = Log.ForContext<AppSettingsService>();

    private readonly IConfigurationProvider configurationProvider;
    private readonly IPackageService packageService;
    private readonly IPackagedSettingsService? packagedSettingsService;

    /// <summary>
    /// The constructor's LoadAllSettings replaces these initial values and the property
    /// initializers below, so the loader defaults are the ones that take effect.
    /// </summary>
    private bool launchOnStartup = true;
    private bool flashNotificationInTaskbar = false;
    private bool minimizeOnClose = true;
    private bool alwaysOnTop = false;
    private bool isHardwareAccelerationEnabled = true;
    private bool useClient2Daily = false;
    private string language = "en-US";
    private string notificationPosition = "TopRight";
    private string notificationDisplay = "1";

    /// <summary>
    /// Keyed by property name (for example "IsDevToolsEnabled"), not by the store key
    /// ("DevToolsEnabled"). LoadAllSettings and SetPodUrlFromSource fill it.
    /// </summary>
    private readonly Dictionary<string, SettingSource> settingSources = new();

    public string PodUrl { get; private set; } = "https://my.pod.example";
    public bool IsDevToolsEnabled { get; private set; } = true;
    public string NotificationStyle { get; private set; } = "custom";
    public bool IsMicrophoneEnabled { get; private set; } = true;
    public bool IsCameraEnabled { get; private set; } = true;
    public bool IsGeolocationEnabled { get; private set; } = true;
    public bool IsPodUrlEditable { get; private set; } = true;
    public string LoggingLevel { get; private set; } = "Verbose";
    public IReadOnlyList<string> CertificateWhitelist { get; private set; } = new List<string>();

    public AppSettingsService(
        IConfigurationProvider configurationProvider,
        IPackageService packageService,
        IPackagedSettingsService packagedSettingsService)
    {
        this.configurationProvider = configurationProvider;
        this.packageService = packageService;
        this.packagedSettingsService = packagedSettingsService;

        // Runs before any caller can subscribe to OnAppSettingsChanged, and it assigns fields
        // directly, so the initial load raises no events and writes nothing back.
        LoadAllSettings();
    }

    public bool LaunchOnStartup
    {
        get => launchOnStartup;
        set => UpdateSetting(ref launchOnStartup, value, "LaunchOnStartup");
    }

    public bool FlashNotificationInTaskbar
    {
        get => flashNotificationInTaskbar;
        set => UpdateSetting(ref flashNotificationInTaskbar, value, "FlashNotificationInTaskbar");
    }

    public bool MinimizeOnClose
    {
        get => minimizeOnClose;
        set => UpdateSetting(ref minimizeOnClose, value, "MinimizeOnClose");
    }

    public bool AlwaysOnTop
    {
        get => alwaysOnTop;
        set => UpdateSetting(ref alwaysOnTop, value, "AlwaysOnTop");
    }

    public bool IsHardwareAccelerationEnabled
    {
        get => isHardwareAccelerationEnabled;
        // The store key differs from the property name, so the property name is passed explicitly.
        // The load side reads the same "HardwareAccelerationEnabled" key.
        set => UpdateSetting(ref isHardwareAccelerationEnabled, value, "HardwareAccelerationEnabled", "IsHardwareAccelerationEnabled");
    }

    public bool UseClient2Daily
    {
        get => useClient2Daily;
        set => UpdateSetting(ref useClient2Daily, value, "UseClient2Daily");
    }

    public string Language
    {
        get => language;
        set => UpdateSetting(ref language, value, "Language");
    }

    public bool IsCustomSupportLinkEnabled { get; private set; }
    public string? CustomSupportLinkAddress { get; private set; }
    public string? CustomSupportLinkText { get; private set; }

    public string NotificationPosition
    {
        get => notificationPosition;
        set => UpdateSetting(ref notificationPosition, value, "NotificationPosition");
    }

    public string NotificationDisplay
    {
        get => notificationDisplay;
        set => UpdateSetting(ref notificationDisplay, value, "NotificationDisplay");
    }

    public string? ProxyPacUrl { get; private set; }
    public IReadOnlyList<string>? WhitelistUrl { get; private set; }

    public event Action<string>? OnAppSettingsChanged;

    /// <summary>
    /// Public, so other code can raise the event as well. UpdateSetting passes the changed
    /// property's name as the payload.
    /// </summary>
    public void NotifyUpdate(string data) => OnAppSettingsChanged?.Invoke(data);

    /// <summary>
    /// Saves and logs only when the value differs. Unlike the UpdateSetting-based setters, it
    /// raises no OnAppSettingsChanged event.
    /// </summary>
    public void SetPodUrl(string podUrl)
    {
        if (PodUrl != podUrl)
        {
            var oldValue = PodUrl;
            PodUrl = podUrl;
            SaveSetting("PodUrl", podUrl);
            Logger.Information("Application setting '{SettingName}' changed from '{OldValue}' to '{NewValue}'.", "PodUrl", oldValue, podUrl);
        }
    }

    public void SetPodUrlFromSource(string podUrl, SettingSource source)
    {
        SetPodUrl(podUrl);
        // Runs even when SetPodUrl found the value unchanged, so the recorded source is updated
        // either way.
        settingSources["PodUrl"] = source;
    }

    /// <summary>
    /// Reloads every store and overwrites settingSources, so GetSetting's result replaces any
    /// source recorded by SetPodUrlFromSource. Fields are assigned directly, so no change events
    /// fire and nothing is saved.
    /// </summary>
    public void Refresh() => LoadAllSettings();

    /// <summary>
    /// CallerMemberName fills propertyName with the calling property, e.g. "AlwaysOnTop", which
    /// becomes the event payload and the logged name. registryKey is the store key that SaveSetting
    /// writes.
    /// </summary>
    private void UpdateSetting<T>(ref T field, T value, string registryKey, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
    {
        if (!System.Collections.Generic.EqualityComparer<T>.Default.Equals(field, value))
        {
            // The field is assigned before saving and notifying, so listeners that read the
            // property inside their handler see the new value.
            field = value;
            SaveSetting(registryKey, value);
            NotifyUpdate(propertyName);
            Logger.Information("Application setting '{SettingName}' changed to '{NewValue}'.", propertyName, value);
        }
    }

    /// <summary>
    /// Writes only to the per-user store: the packaged settings store when packaged, otherwise
    /// Hkcu. It never writes to the GPO or Hklm sources. GetSetting checks both GPO sources first,
    /// so a policy value for the same key still wins on the next load, while a saved user value
    /// does outrank Hklm.
    /// </summary>
    private void SaveSetting(string key, object? value)
    {
        // A null, e.g. Language set to null, is not persisted. By then UpdateSetting has already
        // changed the field, and it still raises the event.
        if (value == null) return;
        if (packageService.IsPackaged && packagedSettingsService != null)
        {
            // The packaged branch writes only bool, string and int values; a value of any other
            // type is dropped without a write.
            if (value is bool b) packagedSettingsService.SetBool(key, b);
            else if (value is string s) packagedSettingsService.SetString(key, s);
            else if (value is int i) packagedSettingsService.SetInt(key, i);
        }
        else
        {
            configurationProvider.SetValue(SettingSource.Hkcu, key, value);
        }
    }

    /// <summary>
    /// Each entry calls its loader afresh. It therefore reports what the stores hold now and which
    /// store supplied it, which can differ from in-memory values changed since the last load.
    /// Source is the SettingSource enum name as text.
    /// </summary>
    public IDictionary<string, (object? Value, string? Source)> GetSettingsForLogging()
    {
        var settings = new Dictionary<string, (object? Value, string? Source)>();

        void Add<T>(string name, Func<SettingResult<T>> loadFunc)
        {
            var result = loadFunc();
            settings[name] = (result.Value, result.Source.ToString());
        }

        Add("PodUrl", LoadPodUrlConfiguration);
        Add("IsDevToolsEnabled", LoadDevToolsConfiguration);
        Add("NotificationStyle", LoadNotificationStyleConfiguration);
        Add("LaunchOnStartup", LoadLaunchOnStartupConfiguration);
        Add("FlashNotificationInTaskbar", LoadFlashNotificationConfiguration);
        Add("IsMicrophoneEnabled", LoadMicrophoneConfiguration);
        Add("IsCameraEnabled", LoadCameraConfiguration);
        Add("IsGeolocationEnabled", LoadGeolocationConfiguration);
        Add("MinimizeOnClose", LoadMinimizeOnCloseConfiguration);
        Add("AlwaysOnTop", LoadAlwaysOnTopConfiguration);
        Add("IsHardwareAccelerationEnabled", LoadHardwareAccelerationConfiguration);
        Add("CertificateWhitelist", LoadCertificateWhitelistConfiguration);
        Add("ProxyPacUrl", LoadProxyPacUrlConfiguration);
        Add("UseClient2Daily", LoadClient2DailyConfiguration);
        Add("WhitelistUrl", LoadWhitelistUrlConfiguration);
        Add("Language", LoadLanguageConfiguration);
        Add("LoggingLevel", LoadLoggingLevelConfiguration);
        Add("IsCustomSupportLinkEnabled", LoadCustomSupportLinkEnabledConfiguration);
        Add("CustomSupportLinkAddress", LoadCustomSupportLinkAddressConfiguration);
        Add("CustomSupportLinkText", LoadCustomSupportLinkTextConfiguration);
        Add("NotificationPosition", LoadNotificationPositionConfiguration);
        Add("NotificationDisplay", LoadNotificationDisplayConfiguration);

        return settings;
    }

    /// <summary>
    /// Returns null for a name never loaded or set, for example a misspelt property name or a store
    /// key such as "DevToolsEnabled".
    /// </summary>
    public SettingSource? GetSettingSource(string settingName) =>
        settingSources.TryGetValue(settingName, out var src) ? src : (SettingSource?)null;

    /// <summary>
    /// Each loader's value goes to its property or backing field, and its source goes to
    /// settingSources under the property name. Backing fields are written directly, which bypasses
    /// the setters' save and notify logic.
    /// </summary>
    private void LoadAllSettings()
    {
        var pod = LoadPodUrlConfiguration();
        PodUrl = pod.Value;
        settingSources["PodUrl"] = pod.Source;

        var dev = LoadDevToolsConfiguration();
        IsDevToolsEnabled = dev.Value;
        settingSources["IsDevToolsEnabled"] = dev.Source;

        var notif = LoadNotificationStyleConfiguration();
        NotificationStyle = notif.Value;
        settingSources["NotificationStyle"] = notif.Source;

        var launch = LoadLaunchOnStartupConfiguration();
        launchOnStartup = launch.Value;
        settingSources["LaunchOnStartup"] = launch.Source;

        var flash = LoadFlashNotificationConfiguration();
        flashNotificationInTaskbar = flash.Value;
        settingSources["FlashNotificationInTaskbar"] = flash.Source;

        var mic = LoadMicrophoneConfiguration();
        IsMicrophoneEnabled = mic.Value;
        settingSources["IsMicrophoneEnabled"] = mic.Source;

        var cam = LoadCameraConfiguration();
        IsCameraEnabled = cam.Value;
        settingSources["IsCameraEnabled"] = cam.Source;

        var geo = LoadGeolocationConfiguration();
        IsGeolocationEnabled = geo.Value;
        settingSources["IsGeolocationEnabled"] = geo.Source;

        var min = LoadMinimizeOnCloseConfiguration();
        minimizeOnClose = min.Value;
        settingSources["MinimizeOnClose"] = min.Source;

        var onTop = LoadAlwaysOnTopConfiguration();
        alwaysOnTop = onTop.Value;
        settingSources["AlwaysOnTop"] = onTop.Source;

        var hw = LoadHardwareAccelerationConfiguration();
        isHardwareAccelerationEnabled = hw.Value;
        settingSources["IsHardwareAccelerationEnabled"] = hw.Source;

        var ct = LoadCertificateWhitelistConfiguration();
        CertificateWhitelist = ct.Value;
        settingSources["CertificateWhitelist"] = ct.Source;

        var pac = LoadProxyPacUrlConfiguration();
        ProxyPacUrl = pac.Value;
        settingSources["ProxyPacUrl"] = pac.Source;

        var c2d = LoadClient2DailyConfiguration();
        useClient2Daily = c2d.Value;
        settingSources["UseClient2Daily"] = c2d.Source;

        var wl = LoadWhitelistUrlConfiguration();
        WhitelistUrl = wl.Value;
        settingSources["WhitelistUrl"] = wl.Source;

        var log = LoadLoggingLevelConfiguration();
        LoggingLevel = log.Value;
        settingSources["LoggingLevel"] = log.Source;

        var csEn = LoadCustomSupportLinkEnabledConfiguration();
        IsCustomSupportLinkEnabled = csEn.Value;
        settingSources["IsCustomSupportLinkEnabled"] = csEn.Source;

        var csAddr = LoadCustomSupportLinkAddressConfiguration();
        CustomSupportLinkAddress = csAddr.Value;
        settingSources["CustomSupportLinkAddress"] = csAddr.Source;

        var csText = LoadCustomSupportLinkTextConfiguration();
        CustomSupportLinkText = csText.Value;
        settingSources["CustomSupportLinkText"] = csText.Source;

        var notifyPos = LoadNotificationPositionConfiguration();
        notificationPosition = notifyPos.Value;
        settingSources["NotificationPosition"] = notifyPos.Source;

        var notifyDisp = LoadNotificationDisplayConfiguration();
        notificationDisplay = notifyDisp.Value;
        settingSources["NotificationDisplay"] = notifyDisp.Source;

        var podEdit = LoadIsPodUrlEditableConfiguration();
        IsPodUrlEditable = podEdit.Value;
        settingSources["IsPodUrlEditable"] = podEdit.Source;

        var lang = LoadLanguageConfiguration();
        language = lang.Value;
        settingSources["Language"] = lang.Source;
    }

    /// <summary>
    /// Lookup order is GpoHklm, then GpoHkcu, then either the packaged store (when packaged and a
    /// packaged service exists) or Hkcu, never both, then Hklm, and finally the default. The first
    /// non-null raw value goes through converter, so a present but malformed value still counts as
    /// coming from that store and yields the converter's fallback. For example, LaunchOnStartup set
    /// to "maybe" in GpoHkcu gives Value true (the ConvertToBool default) with Source GpoHkcu.
    /// </summary>
    private SettingResult<T> GetSetting<T>(string key, T defaultValue, Func<object?, T> converter)
    {
        object? val = configurationProvider.GetValue(SettingSource.GpoHklm, key);
        if (val != null) return new() { Value = converter(val), Source = SettingSource.GpoHklm };

        val = configurationProvider.GetValue(SettingSource.GpoHkcu, key);
        if (val != null) return new() { Value = converter(val), Source = SettingSource.GpoHkcu };

        if (packageService.IsPackaged && packagedSettingsService != null)
        {
            var packedVal = packagedSettingsService.GetObject(key);
            if (packedVal != null) return new() { Value = converter(packedVal), Source = SettingSource.Msix };
        }
        else
        {
            val = configurationProvider.GetValue(SettingSource.Hkcu, key);
            if (val != null) return new() { Value = converter(val), Source = SettingSource.Hkcu };
        }

        // The call with defaultValue supplies the value. The second call, without a default,
        // decides whether Hklm actually held the key, so Source is Default only when every store
        // came up empty.
        val = configurationProvider.GetValue(SettingSource.Hklm, key, defaultValue);
        var source = configurationProvider.GetValue(SettingSource.Hklm, key) != null ? SettingSource.Hklm : SettingSource.Default;
        // The converter also receives the default here. For CertificateWhitelist the default is a
        // read-only collection, not a string[], so ParseWhitelistObject returns a new empty list.
        return new() { Value = converter(val), Source = source };
    }

    private SettingResult<string> LoadPodUrlConfiguration() => GetSetting(
        "PodUrl",
        "https://<tenant>.pod.example",
        v => v as string ?? "https://<tenant>.pod.example"
    );

    private SettingResult<bool> LoadIsPodUrlEditableConfiguration() => GetSetting(
        "IsPodUrlEditable",
        true,
        v => ConvertToBool(v, true)
    );

    private SettingResult<bool> LoadDevToolsConfiguration() => GetSetting(
        "DevToolsEnabled",
        true,
        v => ConvertToBool(v, true)
    );

    /// <summary>
    /// Matches ignoring case: "Native" or "NATIVE" give "native", and any other string, a
    /// non-string or nothing gives "custom".
    /// </summary>
    private SettingResult<string> LoadNotificationStyleConfiguration() => GetSetting(
        "NotificationStyle",
        "custom",
        v => (v as string)?.ToLowerInvariant() == "native" ? "native" : "custom"
    );

    private SettingResult<bool> LoadLaunchOnStartupConfiguration() => GetSetting(
        "LaunchOnStartup",
        true,
        v => ConvertToBool(v, true)
    );

    private SettingResult<bool> LoadFlashNotificationConfiguration() => GetSetting(
        "FlashNotificationInTaskbar",
        false,
        v => ConvertToBool(v, false)
    );

    private SettingResult<bool> LoadMicrophoneConfiguration() => GetSetting(
        "MicrophoneEnabled",
        true,
        v => ConvertToBool(v, true)
    );

    private SettingResult<bool> LoadCameraConfiguration() => GetSetting(
        "CameraEnabled",
        true,
        v => ConvertToBool(v, true)
    );

    private SettingResult<bool> LoadGeolocationConfiguration() => GetSetting(
        "GeolocationEnabled",
        true,
        v => ConvertToBool(v, true)
    );

    private SettingResult<bool> LoadMinimizeOnCloseConfiguration() => GetSetting(
        "MinimizeOnClose",
        true,
        v => ConvertToBool(v, true)
    );

    private SettingResult<bool> LoadAlwaysOnTopConfiguration() => GetSetting(
        "AlwaysOnTop",
        false,
        v => ConvertToBool(v, false)
    );

    private SettingResult<bool> LoadHardwareAccelerationConfiguration() => GetSetting(
        "HardwareAccelerationEnabled",
        true,
        v => ConvertToBool(v, true)
    );

    private SettingResult<bool> LoadClient2DailyConfiguration() => GetSetting(
        "UseClient2Daily",
        false,
        v => ConvertToBool(v, false)
    );

    /// <summary>
    /// With a null default, Value stays null when no store holds the key or the stored value is not
    /// a string.
    /// </summary>
    private SettingResult<string?> LoadProxyPacUrlConfiguration() => GetSetting<string?>(
        "ProxyPacUrl",
        null,
        v => v as string
    );

    private SettingResult<string> LoadLanguageConfiguration() => GetSetting(
        "Language",
        "en-US",
        v => v as string ?? "en-US"
    );

    private SettingResult<string> LoadNotificationPositionConfiguration() => GetSetting(
        "NotificationPosition",
        "TopRight",
        v => v as string ?? "TopRight"
    );

    private SettingResult<string> LoadNotificationDisplayConfiguration() => GetSetting(
        "NotificationDisplay",
        "1",
        v => v as string ?? "1"
    );

    private SettingResult<string> LoadLoggingLevelConfiguration() => GetSetting(
        "LoggingLevel",
        "Verbose",
        v => ConvertToLoggingLevel(v, "Verbose")
    );

    private SettingResult<bool> LoadCustomSupportLinkEnabledConfiguration() => GetSetting(
        "CustomSupportLinkEnabled",
        false,
        v => ConvertToBool(v, false)
    );

    private SettingResult<string?> LoadCustomSupportLinkAddressConfiguration() => GetSetting<string?>(
        "CustomSupportLinkAddress",
        null,
        v => ValidateHttpsUrl(v)
    );

    // Rejects non-http(s) URLs that may have been injected via registry/GPO to prevent javascript:, file://, data:, etc.
    private static string? ValidateHttpsUrl(object? value)
    {
        if (value == null)
            return null;

        if (value is string str)
        {
            var trimmed = str.Trim();
            if (string.IsNullOrWhiteSpace(trimmed))
                return null;

            if (Uri.TryCreate(trimmed, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp))
            {
                return uri.AbsoluteUri;
            }

            Logger.Warning("Ignored invalid CustomSupportLinkAddress value from registry/GPO: {Value}", str);
        }

        // Non-string values such as an int reach here without a warning.
        return null;
    }

    private SettingResult<string?> LoadCustomSupportLinkTextConfiguration() => GetSetting<string?>(
        "CustomSupportLinkText",
        null,
        v => v as string
    );

    /// <summary>
    /// Accepts an int level 0–5, or a string that is either such a number or a level name. For
    /// example, 2 gives "Information", " warning " gives "Warning", "7" parses to 7 and falls to
    /// defaultValue, and any other type gives defaultValue.
    /// </summary>
    private string ConvertToLoggingLevel(object? value, string defaultValue)
    {
        if (value == null) return defaultValue;

        if (value is int i)
        {
            return i switch
            {
                0 => "Verbose",
                1 => "Debug",
                2 => "Information",
                3 => "Warning",
                4 => "Error",
                5 => "Fatal",
                _ => defaultValue
            };
        }

        if (value is string s && !string.IsNullOrWhiteSpace(s))
        {
            var trimmed = s.Trim();

            // Numeric strings recurse into the int branch, so "3" and 3 both give "Warning".
            if (int.TryParse(trimmed, out var num))
                return ConvertToLoggingLevel(num, defaultValue);

            var levels = new[] { "Verbose", "Debug", "Information", "Warning", "Error", "Fatal" };
            foreach (var level in levels)
            {
                if (string.Equals(trimmed, level, StringComparison.OrdinalIgnoreCase))
                    return level;
            }
        }

        return defaultValue;
    }

    /// <summary>
    /// The store key is "CtWhitelist", while the property and its settingSources entry are named
    /// CertificateWhitelist.
    /// </summary>
    private SettingResult<IReadOnlyList<string>> LoadCertificateWhitelistConfiguration() => GetSetting(
        "CtWhitelist",
        new List<string>().AsReadOnly(),
        v => ParseWhitelistObject(v)
    );

    /// <summary>
    /// Value is null when the converter receives null. Any stored value that is not a string array
    /// becomes an empty list, so an empty list stays distinguishable from an absent setting.
    /// </summary>
    private SettingResult<IReadOnlyList<string>?> LoadWhitelistUrlConfiguration() => GetSetting<IReadOnlyList<string>?>(
        "WhitelistUrl",
        null,
        v => v is object o ? ParseWhitelistObject(o) : null
    );

    /// <summary>
    /// true or "True" give true, 0 or "0" give false, and 5 or "5" give true. "yes", a long or null
    /// give defaultValue. bool.TryParse runs before int.TryParse and ignores case and surrounding
    /// whitespace.
    /// </summary>
    private bool ConvertToBool(object? value, bool defaultValue)
    {
        switch (value)
        {
            case bool b: return b;
            case int i: return i != 0;
            case string s when bool.TryParse(s, out var b): return b;
            case string s when int.TryParse(s, out var i): return i != 0;
            default: return defaultValue;
        }
    }

    /// <summary>
    /// Only a string[] yields entries. Each entry is trimmed and lower-cased and blank ones are
    /// dropped, so {" Foo.Example ", "", "  "} becomes ["foo.example"]. A single string or any
    /// other type gives an empty list.
    /// </summary>
    private IReadOnlyList<string> ParseWhitelistObject(object? registryValue)
    {
        if (registryValue == null) return new List<string>().AsReadOnly();

        if (registryValue is string[] strs)
        {
            return strs
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Select(s => s.Trim().ToLowerInvariant())
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .ToList()
                .AsReadOnly();
        }

        return new List<string>().AsReadOnly();
    }

    /// <summary>
    /// Pairs a converted value with the store it came from; GetSetting sets both members on every
    /// return path.
    /// </summary>
    private class SettingResult<T>
    {
        public T Value { get; set; } = default!;
        public SettingSource Source { get; set; }
    }
}
