using System.Windows;
using Microsoft.Win32;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Services;

/// <summary>
/// Creates a save-file dialog for each request, such as "Save logs as…".
/// </summary>
public class SaveFileDialogServiceFactory : ISaveFileDialogServiceFactory
{
    public ISaveFileDialogService Create() => new SaveFileDialogService();
}

/// <summary>
/// The Windows save-file dialog, shown modally on the UI thread.
/// </summary>
public class SaveFileDialogService : ISaveFileDialogService
{
    public Task<string?> ShowDialogAsync(string defaultFileName, string filter)
    {
        return Application.Current.Dispatcher.InvokeAsync(() =>
        {
            var dialog = new SaveFileDialog
            {
                FileName = defaultFileName,
                Filter = filter
            };
            var owner = Application.Current.MainWindow;
            var accepted = owner is { IsVisible: true } ? dialog.ShowDialog(owner) : dialog.ShowDialog();
            return accepted == true ? dialog.FileName : null;
        }).Task;
    }
}
