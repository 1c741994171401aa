/*
 * Translates the core button and icon choices into WPF message box arguments, shows the box on the
 * application's dispatcher and maps the clicked button back to a core result, so it can be called
 * from any thread.
 */
using System.Windows;
using Valnonia.Messaging.Core.Interfaces;
using CoreMessageBoxButton = Valnonia.Messaging.Core.Interfaces.MessageBoxButton;
using CoreMessageBoxResult = Valnonia.Messaging.Core.Interfaces.MessageBoxResult;
using WpfMessageBoxButton = System.Windows.MessageBoxButton;
using WpfMessageBoxResult = System.Windows.MessageBoxResult;

namespace Valnonia.Messaging.Services;

/// <summary>
/// Modal prompts over the WPF message box, shown on the UI thread.
/// </summary>
public class MessageBoxService : IMessageBoxService
{
    public CoreMessageBoxResult Show(string message, string title, CoreMessageBoxButton buttons, MessageBoxIcon icon)
    {
        // Ok and any value not listed fall back to a single OK button.
        var button = buttons switch
        {
            CoreMessageBoxButton.OkCancel => WpfMessageBoxButton.OKCancel,
            CoreMessageBoxButton.YesNo => WpfMessageBoxButton.YesNo,
            CoreMessageBoxButton.YesNoCancel => WpfMessageBoxButton.YesNoCancel,
            _ => WpfMessageBoxButton.OK
        };
        // Any icon not listed shows no image.
        var image = icon switch
        {
            MessageBoxIcon.Error => MessageBoxImage.Error,
            MessageBoxIcon.Warning => MessageBoxImage.Warning,
            MessageBoxIcon.Information => MessageBoxImage.Information,
            MessageBoxIcon.Question => MessageBoxImage.Question,
            _ => MessageBoxImage.None
        };

        // Invoke blocks the caller until the box is closed; on the UI thread it runs the delegate
        // directly.
        var result = Application.Current.Dispatcher.Invoke(() =>
        {
            // A hidden or never-shown main window has no usable handle, so the box is then unowned.
            var owner = Application.Current.MainWindow;
            return owner is { IsVisible: true }
                ? MessageBox.Show(owner, message, title, button, image)
                : MessageBox.Show(message, title, button, image);
        });

        // Any WPF result without a core counterpart becomes None.
        return result switch
        {
            WpfMessageBoxResult.OK => CoreMessageBoxResult.Ok,
            WpfMessageBoxResult.Cancel => CoreMessageBoxResult.Cancel,
            WpfMessageBoxResult.Yes => CoreMessageBoxResult.Yes,
            WpfMessageBoxResult.No => CoreMessageBoxResult.No,
            _ => CoreMessageBoxResult.None
        };
    }
}
