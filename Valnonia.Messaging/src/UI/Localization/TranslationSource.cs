using System.ComponentModel;
using System.Globalization;
using Valnonia.Messaging.Core.Resources;

namespace Valnonia.Messaging.UI.Localization;

/// <summary>
/// Binding source for localized strings: XAML binds to Instance[Key], and Refresh re-evaluates
/// every such binding after the UI culture changes.
/// </summary>
public class TranslationSource : INotifyPropertyChanged
{
    public static TranslationSource Instance { get; } = new();

    public event PropertyChangedEventHandler? PropertyChanged;

    public string? this[string key] => Strings.ResourceManager.GetString(key, CultureInfo.CurrentUICulture);

    public void Refresh()
    {
        // "Item[]" is the name WPF uses for indexer bindings.
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
    }
}
