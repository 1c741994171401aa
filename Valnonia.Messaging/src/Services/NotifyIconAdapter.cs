using System;
using System.Drawing;
using System.Windows.Forms;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Interfaces;

namespace Valnonia.Messaging.Services;

/// <summary>
/// The system-tray icon, over a Windows Forms NotifyIcon. Disposing it removes the icon;
/// otherwise a ghost icon stays in the tray after exit.
/// </summary>
public class NotifyIconAdapter : ISystemTrayDependencies
{
    private static readonly ILogger Logger = Log.ForContext<NotifyIconAdapter>();

    /// <summary>
    /// NotifyIcon.Text throws for longer text.
    /// </summary>
    private const int MaxTextLength = 127;

    private readonly INotifyIcon notifyIcon = new WinFormsNotifyIcon();

    public string Text
    {
        get => notifyIcon.Text;
        set => notifyIcon.Text = value.Length > MaxTextLength ? value[..MaxTextLength] : value;
    }

    public bool Visible
    {
        get => notifyIcon.Visible;
        set => notifyIcon.Visible = value;
    }

    public event EventHandler DoubleClick
    {
        add => notifyIcon.DoubleClick += value;
        remove => notifyIcon.DoubleClick -= value;
    }

    /// <summary>
    /// Takes the icon associated with the file, so an .ico or an executable both work. A missing
    /// file falls back to the generic application icon, since a NotifyIcon without an icon is not
    /// shown at all.
    /// </summary>
    public void SetIcon(string iconPath)
    {
        try
        {
            notifyIcon.Icon = Icon.ExtractAssociatedIcon(iconPath) ?? SystemIcons.Application;
        }
        catch (Exception ex)
        {
            Logger.Warning(ex, "Failed to load tray icon from {IconPath}; using the default icon.", iconPath);
            notifyIcon.Icon = SystemIcons.Application;
        }
    }

    public void SetToolTip(string tooltip) => Text = tooltip;

    /// <summary>
    /// The menu must be a Windows Forms ContextMenuStrip.
    /// </summary>
    public void SetContextMenu(object menu) => notifyIcon.ContextMenuStrip = (ContextMenuStrip)menu;

    public void Dispose() => notifyIcon.Dispose();

    /// <summary>
    /// INotifyIcon over the sealed Windows Forms NotifyIcon.
    /// </summary>
    private sealed class WinFormsNotifyIcon : INotifyIcon
    {
        private readonly NotifyIcon icon = new NotifyIcon();

        public string Text { get => icon.Text; set => icon.Text = value; }
        public Icon Icon { get => icon.Icon!; set => icon.Icon = value; }
        public bool Visible { get => icon.Visible; set => icon.Visible = value; }
        public ContextMenuStrip ContextMenuStrip { get => icon.ContextMenuStrip!; set => icon.ContextMenuStrip = value; }

        public event EventHandler DoubleClick
        {
            add => icon.DoubleClick += value;
            remove => icon.DoubleClick -= value;
        }

        public event MouseEventHandler MouseClick
        {
            add => icon.MouseClick += value;
            remove => icon.MouseClick -= value;
        }

        public void Dispose() => icon.Dispose();
    }
}
