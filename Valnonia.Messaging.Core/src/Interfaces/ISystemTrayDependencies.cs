/*
 * Abstracts a system tray icon: its text, visibility, icon, tooltip, an untyped context menu and a
 * double-click event. It is disposable.
 */
using Valnonia.Messaging.Core.Application.DTOs;
using System;

namespace Valnonia.Messaging.Core.Interfaces
{
    public interface ISystemTrayDependencies : IDisposable
    {
        string Text { get; set; }
        bool Visible { get; set; }
        void SetIcon(string iconPath);
        void SetToolTip(string tooltip);
        void SetContextMenu(object menu);
        event EventHandler DoubleClick;
    }
}
