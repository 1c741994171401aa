using Valnonia.Messaging.Core.Interfaces;
using Windows.Storage;

namespace Valnonia.Messaging.Services;

/// <summary>
/// Settings stored in the package's local settings; only usable when the app is packaged.
/// </summary>
public class PackagedSettingsService : IPackagedSettingsService
{
    private readonly ApplicationDataContainer settings = ApplicationData.Current.LocalSettings;

    public object? GetObject(string key) => this.settings.Values.TryGetValue(key, out var value) ? value : null;

    public void SetBool(string key, bool value) => this.settings.Values[key] = value;

    public void SetString(string key, string value) => this.settings.Values[key] = value;

    public void SetInt(string key, int value) => this.settings.Values[key] = value;
}
