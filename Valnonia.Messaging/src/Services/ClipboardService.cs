/*
 * Forwards each call straight to the static WPF Clipboard class, so its threading and failure
 * behaviour reach the caller unchanged.
 */
using System.Windows;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Services;

public class ClipboardService : IClipboardService
{
    public string GetText() => Clipboard.GetText();

    public void SetText(string text) => Clipboard.SetText(text);

    public IDataObject GetDataObject() => Clipboard.GetDataObject();
}
