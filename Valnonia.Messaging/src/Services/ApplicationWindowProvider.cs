using System.Windows;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Services;

/// <summary>
/// The app's open WPF windows that implement <see cref="IWindow"/>; a window's name is its Tag.
/// Call on the UI thread.
/// </summary>
public class ApplicationWindowProvider : IApplicationWindowProvider
{
    public IEnumerable<IWindow> GetAllWindows() => Application.Current.Windows.OfType<IWindow>().ToList();

    public IWindow? GetWindowByName(string name) =>
        Application.Current.Windows.OfType<IWindow>().FirstOrDefault(w => w.Tag as string == name);
}
