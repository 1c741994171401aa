using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Core.Resources;
using Valnonia.Messaging.Enums;

namespace Valnonia.Messaging.Services;

/// <summary>
/// Shows the tray icon with the app name as tooltip and a menu to show the app, set presence and
/// quit. The checked presence item follows IPresenceService.PresenceChanged.
/// </summary>
public class SystemTrayService
{
    private static readonly ILogger Logger = Log.ForContext<SystemTrayService>();
    private readonly IPresenceService presenceService;
    private readonly IBringToFrontService bringToFrontService;
    private readonly IDispatcherService dispatcherService;
    private readonly Dictionary<PresenceCategory, ToolStripMenuItem> presenceItems = new();

    /// <summary>
    /// Builds the menu and shows the icon at once, so resolving this service is what puts the
    /// icon in the tray.
    /// </summary>
    public SystemTrayService(
        ISystemTrayDependencies trayIcon,
        IPresenceService presenceService,
        IBringToFrontService bringToFrontService,
        IAppHost appHost,
        IDispatcherService dispatcherService)
    {
        this.presenceService = presenceService;
        this.bringToFrontService = bringToFrontService;
        this.dispatcherService = dispatcherService;

        var menu = new ContextMenuStrip();
        menu.Items.Add(string.Format(CultureInfo.CurrentUICulture, Strings.SystemTray_ShowApp_Format, Strings.App_Name), null, (s, e) => ShowMainWindow());
        menu.Items.Add(new ToolStripSeparator());
        AddPresenceItem(menu, PresenceCategory.Online, Strings.SystemTray_Status_Online);
        AddPresenceItem(menu, PresenceCategory.Busy, Strings.SystemTray_Status_Busy);
        AddPresenceItem(menu, PresenceCategory.BeRightBack, Strings.SystemTray_Status_BeRightBack);
        AddPresenceItem(menu, PresenceCategory.InAMeeting, Strings.SystemTray_Status_InAMeeting);
        AddPresenceItem(menu, PresenceCategory.OutOfOffice, Strings.SystemTray_Status_OutOfOffice);
        menu.Items.Add(new ToolStripSeparator());
        menu.Items.Add(Strings.SystemTray_Exit, null, (s, e) => appHost.ShutdownApp());

        // The executable's own icon stands in for the tray art.
        trayIcon.SetIcon(Environment.ProcessPath ?? string.Empty);
        trayIcon.SetToolTip(Strings.App_Name);
        trayIcon.SetContextMenu(menu);
        trayIcon.DoubleClick += (s, e) => ShowMainWindow();
        trayIcon.Visible = true;

        presenceService.PresenceChanged += OnPresenceChanged;
        OnPresenceChanged(presenceService.CurrentStatus);
    }

    private void AddPresenceItem(ContextMenuStrip menu, PresenceCategory presence, string text)
    {
        // SetPresence sends the choice to the page; it is dropped while the client is not ready.
        var item = new ToolStripMenuItem(text, null, (s, e) => presenceService.SetPresence(presence));
        presenceItems[presence] = item;
        menu.Items.Add(item);
    }

    private void ShowMainWindow() => bringToFrontService.BringToFront("main", "system-tray");

    /// <summary>
    /// Presence can change from any thread, so the menu is updated on the UI thread. Statuses
    /// without a menu item leave every item unchecked.
    /// </summary>
    private void OnPresenceChanged(PresenceCategory presence)
    {
        dispatcherService.Invoke(() =>
        {
            foreach (var pair in presenceItems)
                pair.Value.Checked = pair.Key == presence;
        });
        Logger.Debug("Tray presence set to {Presence}", presence);
    }
}
