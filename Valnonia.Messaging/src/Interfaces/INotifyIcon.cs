/*
 * Disposable abstraction over a Windows Forms tray icon, with its tooltip text, image, context
 * menu and click events.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Valnonia.Messaging.Interfaces;

public interface INotifyIcon : IDisposable
{
    string Text { get; set; }

    Icon Icon { get; set; }

    bool Visible { get; set; }

    ContextMenuStrip ContextMenuStrip { get; set; }

    event EventHandler DoubleClick;

    event MouseEventHandler MouseClick;
}
