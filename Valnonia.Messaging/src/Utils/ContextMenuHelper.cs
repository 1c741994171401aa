using Serilog;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Services.InjectionServices;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace Valnonia.Messaging.Utils;

public static class ContextMenuHelper
{
    private const byte VK_SHIFT = 0x10;
    private const byte VK_CONTROL = 0x11;
    private const byte VK_C = 0x43;
    private const byte VK_X = 0x58;
    private const byte VK_V = 0x56;
    private const uint KEYEVENTF_KEYUP = 0x0002;

#if DEBUG
    private const bool IsDevMode = true;
#else
    private const bool IsDevMode = false;
#endif

    [DllImport("user32.dll")]
    private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, int dwExtraInfo);

    public static void HandleContextMenuRequested(WebView2 webView, CoreWebView2ContextMenuRequestedEventArgs e, bool isDevToolsEnabled, Action? reloadAction, bool showReload = true)
    {
        if (webView == null || e == null || e.ContextMenuTarget == null) return;

        try
        {
            FilterNativeMenuItems(webView, e, e.MenuItems, IsDevMode && isDevToolsEnabled, showReload);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to filter native context menu items.");
        }
    }

    private static void FilterNativeMenuItems(WebView2 webView, CoreWebView2ContextMenuRequestedEventArgs e, IList<CoreWebView2ContextMenuItem> menuItems, bool isDevToolsEnabled, bool showReload)
    {
        if (menuItems == null) return;
        var target = e.ContextMenuTarget;

        for (int i = menuItems.Count - 1; i >= 0; i--)
        {
            var item = menuItems[i];
            if (item == null) continue;
            if (item.Kind == CoreWebView2ContextMenuItemKind.Separator) continue;

            string nameLower = item.Name.ToLowerInvariant();
            bool keep = false;

            // 1. Spellcheck
            if (target.IsEditable && (nameLower.StartsWith("spellcheck") || nameLower == "addtodictionary"))
            {
                keep = true;
            }
            // 2. Link items
            else if (target.HasLinkUri && (nameLower == "copylinklocation" || nameLower == "openlink" || nameLower == "openlinkinnewwindow" || nameLower == "copy"))
            {
                keep = true;
            }
            // 3. Image items
            else if (target.Kind == CoreWebView2ContextMenuTargetKind.Image && nameLower == "copyimage")
            {
                keep = true;
            }
            // 4. Text / Selection items
            else if ((target.Kind == CoreWebView2ContextMenuTargetKind.SelectedText || target.HasSelection) && (nameLower == "copy" || nameLower == "searchweb" || nameLower == "search"))
            {
                keep = true;
            }
            // 5. Editable text items
            else if (target.IsEditable && (nameLower == "cut" || nameLower == "copy" || nameLower == "paste" || nameLower == "pasteasplaintext" || nameLower == "pasteasplain" || nameLower == "pasteandmatchstyle"))
            {
                keep = true;
            }
            // 6. Reload (optional)
            else if (nameLower == "reload" && showReload)
            {
                keep = true;
            }
            // 7. Inspect element (if dev tools enabled)
            else if ((nameLower == "inspectelement" || nameLower == "inspect") && isDevToolsEnabled)
            {
                keep = true;
            }

            if (!keep)
            {
                menuItems.RemoveAt(i);
            }
            else
            {
                if (nameLower == "copyimage")
                {
                    try
                    {
                        var customCopyImageItem = webView.CoreWebView2.Environment.CreateContextMenuItem(Valnonia.Messaging.Core.Resources.Strings.ContextMenu_CopyImage, null, item.Kind);
                        customCopyImageItem.CustomItemSelected += (s, args) =>
                        {
                            HandleCopyImageSelection(webView, e, item);
                        };
                        menuItems.RemoveAt(i);
                        menuItems.Insert(i, customCopyImageItem);
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "Failed to override native context menu item copyImage.");
                    }
                }
                if (item.Kind == CoreWebView2ContextMenuItemKind.Submenu && item.Children != null)
                {
                    try
                    {
                        FilterNativeMenuItems(webView, e, item.Children, isDevToolsEnabled, showReload);
                    }
                    catch (Exception) { }
                }
            }
        }
    }

    private static void HandleCopyImageSelection(WebView2 webView, CoreWebView2ContextMenuRequestedEventArgs e, CoreWebView2ContextMenuItem copyImageItem)
    {
        try
        {
            webView.Focus();
            var serviceProvider = ServiceConfigurator.ServiceProvider;
            var ssfBridge = serviceProvider?.GetService<Core.Interfaces.IManaSSFBridge>();
            if (ssfBridge == null) return;

            string srcUri = e.ContextMenuTarget?.SourceUri ?? string.Empty;
            ssfBridge.SendWriteImageToClipboard(srcUri);
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Failed to trigger SendWriteImageToClipboard from context menu.");
        }
    }

    private static MenuItem? CreateCopyImageMenuItem(WebView2 webView, CoreWebView2ContextMenuRequestedEventArgs e)
    {
        var copyImageItem = e.MenuItems.FirstOrDefault(item => item.Name.Equals("copyImage", StringComparison.OrdinalIgnoreCase));
        if (copyImageItem == null) return null;

        var item = new MenuItem
        {
            Header = Valnonia.Messaging.Core.Resources.Strings.ContextMenu_CopyImage,
            IsEnabled = copyImageItem.IsEnabled
        };
        item.Click += (s, args) => HandleCopyImageSelection(webView, e, copyImageItem);
        return item;
    }

    private static void AppendCopyImageItemIfExists(WebView2 webView, CoreWebView2ContextMenuRequestedEventArgs e, ContextMenu contextMenu)
    {
        var copyImageItem = CreateCopyImageMenuItem(webView, e);
        if (copyImageItem != null)
        {
            // Insert at top, followed by a separator
            contextMenu.Items.Insert(0, copyImageItem);
            contextMenu.Items.Insert(1, new Separator());
        }
    }

    private static void BuildMenuForLink(WebView2 webView, CoreWebView2ContextMenuRequestedEventArgs e, ContextMenu contextMenu, bool isDevToolsEnabled, Action? reloadAction)
    {
        var target = e.ContextMenuTarget;
        var linkUri = SafeGetLinkUri(target);
        bool isMailto = linkUri.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase);
        var inspectItem = e.MenuItems.FirstOrDefault(item => item.Name.Equals("inspectElement", StringComparison.OrdinalIgnoreCase));

        // 1. Copy link location / email
        string copyLinkHeader = isMailto ? Valnonia.Messaging.Core.Resources.Strings.ContextMenu_CopyEmailAddress : Valnonia.Messaging.Core.Resources.Strings.ContextMenu_CopyLink;
        var copyLinkItem = new MenuItem
        {
            Header = copyLinkHeader
        };
        copyLinkItem.Click += (s, args) =>
        {
            try
            {
                if (isMailto)
                {
                    string email = linkUri.Substring("mailto:".Length);
                    int queryIndex = email.IndexOf('?');
                    if (queryIndex >= 0) email = email.Substring(0, queryIndex);
                    System.Windows.Clipboard.SetText(email);
                }
                else
                {
                    System.Windows.Clipboard.SetText(linkUri);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to copy link/email address to clipboard.");
            }
        };
        contextMenu.Items.Add(copyLinkItem);

        // 2. Open link in default browser
        var openInExternalItem = new MenuItem
        {
            Header = Valnonia.Messaging.Core.Resources.Strings.ContextMenu_OpenLink,
            IsEnabled = linkUri.Length < 2083
        };
        openInExternalItem.Click += (s, args) =>
        {
            if (linkUri.Length < 2083)
            {
                try
                {
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = linkUri,
                        UseShellExecute = true
                    });
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to open link in external browser: {Url}", linkUri);
                }
            }
        };
        contextMenu.Items.Add(openInExternalItem);

        // 3. Inspect element
        if (isDevToolsEnabled && inspectItem != null)
        {
            var inspectMenuItem = new MenuItem
            {
                Header = Valnonia.Messaging.Core.Resources.Strings.ContextMenu_InspectElement,
                InputGestureText = "Ctrl+Shift+I"
            };
            inspectMenuItem.Click += (s, args) =>
            {
                webView.CoreWebView2.OpenDevToolsWindow();
            };
            contextMenu.Items.Add(inspectMenuItem);
        }
    }

    private static void BuildMenuForImage(WebView2 webView, CoreWebView2ContextMenuRequestedEventArgs e, ContextMenu contextMenu, bool isDevToolsEnabled, Action? reloadAction, bool showReload)
    {
        var copyImageItem = e.MenuItems.FirstOrDefault(item => item.Name.Equals("copyImage", StringComparison.OrdinalIgnoreCase));
        var inspectItem = e.MenuItems.FirstOrDefault(item => item.Name.Equals("inspectElement", StringComparison.OrdinalIgnoreCase));

        // Copy Image
        if (copyImageItem != null)
        {
            var copyItem = new MenuItem
            {
                Header = Valnonia.Messaging.Core.Resources.Strings.ContextMenu_CopyImage,
                IsEnabled = copyImageItem.IsEnabled
            };
            copyItem.Click += (s, args) =>
            {
                HandleCopyImageSelection(webView, e, copyImageItem);
            };
            contextMenu.Items.Add(copyItem);
        }

        if (showReload || (isDevToolsEnabled && inspectItem != null))
        {
            contextMenu.Items.Add(new Separator());
        }

        // Reload
        if (showReload)
        {
            var reloadItem = new MenuItem
            {
                Header = Valnonia.Messaging.Core.Resources.Strings.ContextMenu_Reload,
                InputGestureText = "Ctrl+R"
            };
            reloadItem.Click += (s, args) =>
            {
                try
                {
                    reloadAction?.Invoke();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to execute reload action from context menu.");
                }
            };
            contextMenu.Items.Add(reloadItem);
        }

        // Inspect element
        if (isDevToolsEnabled && inspectItem != null)
        {
            var inspectMenuItem = new MenuItem
            {
                Header = Valnonia.Messaging.Core.Resources.Strings.ContextMenu_InspectElement,
                InputGestureText = "Ctrl+Shift+I"
            };
            inspectMenuItem.Click += (s, args) =>
            {
                webView.CoreWebView2.OpenDevToolsWindow();
            };
            contextMenu.Items.Add(inspectMenuItem);
        }
    }

    private static void BuildMenuForTextInput(WebView2 webView, CoreWebView2ContextMenuRequestedEventArgs e, ContextMenu contextMenu, bool isDevToolsEnabled, Action? reloadAction, bool showReload)
    {
        // 1. Spellcheck suggestions
        var suggestions = new List<CoreWebView2ContextMenuItem>();
        foreach (var item in e.MenuItems)
        {
            if (item.Name.StartsWith("spellcheck", StringComparison.OrdinalIgnoreCase))
            {
                if (item.Kind == CoreWebView2ContextMenuItemKind.Submenu)
                {
                    try
                    {
                        var children = item.Children;
                        if (children != null)
                        {
                            foreach (var child in children)
                            {
                                if (child != null && !string.IsNullOrWhiteSpace(child.Label))
                                {
                                    suggestions.Add(child);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Debug(ex, "Failed to read children of spellcheck submenu.");
                    }
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(item.Label))
                    {
                        suggestions.Add(item);
                    }
                }
            }
        }

        // Core editing and inspect items
        var cutItem = e.MenuItems.FirstOrDefault(item => item.Name.Equals("cut", StringComparison.OrdinalIgnoreCase));
        var copyItem = e.MenuItems.FirstOrDefault(item => item.Name.Equals("copy", StringComparison.OrdinalIgnoreCase));
        var pasteItem = e.MenuItems.FirstOrDefault(item => item.Name.Equals("paste", StringComparison.OrdinalIgnoreCase));
        var inspectItem = e.MenuItems.FirstOrDefault(item => item.Name.Equals("inspectElement", StringComparison.OrdinalIgnoreCase));

        // Add spelling suggestions
        if (suggestions.Any())
        {
            foreach (var suggestion in suggestions)
            {
                var item = new MenuItem
                {
                    Header = suggestion.Label.Replace("&", "_") // Replace accelerator ampersands
                };
                item.Click += (s, args) =>
                {
                    e.SelectedCommandId = suggestion.CommandId;
                };
                contextMenu.Items.Add(item);
            }
            if (cutItem != null || copyItem != null || pasteItem != null)
            {
                contextMenu.Items.Add(new Separator());
            }
        }

        // Add Cut
        if (cutItem != null)
        {
            var item = new MenuItem
            {
                Header = Valnonia.Messaging.Core.Resources.Strings.ContextMenu_Cut,
                InputGestureText = "Ctrl+X",
                IsEnabled = cutItem.IsEnabled
            };
            item.Click += (s, args) =>
            {
                try
                {
                    webView.Focus();
                    keybd_event(VK_CONTROL, 0, 0, 0);
                    keybd_event(VK_X, 0, 0, 0);
                    keybd_event(VK_X, 0, KEYEVENTF_KEYUP, 0);
                    keybd_event(VK_CONTROL, 0, KEYEVENTF_KEYUP, 0);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to execute Cut command via OS key simulation from context menu.");
                }
            };
            contextMenu.Items.Add(item);
        }

        // Add Copy
        if (copyItem != null)
        {
            var item = new MenuItem
            {
                Header = Valnonia.Messaging.Core.Resources.Strings.ContextMenu_Copy,
                InputGestureText = "Ctrl+C",
                IsEnabled = copyItem.IsEnabled
            };
            item.Click += (s, args) =>
            {
                try
                {
                    webView.Focus();
                    keybd_event(VK_CONTROL, 0, 0, 0);
                    keybd_event(VK_C, 0, 0, 0);
                    keybd_event(VK_C, 0, KEYEVENTF_KEYUP, 0);
                    keybd_event(VK_CONTROL, 0, KEYEVENTF_KEYUP, 0);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to execute Copy command via OS key simulation from context menu.");
                }
            };
            contextMenu.Items.Add(item);
        }

        // Add Paste
        if (pasteItem != null)
        {
            var item = new MenuItem
            {
                Header = Valnonia.Messaging.Core.Resources.Strings.ContextMenu_Paste,
                InputGestureText = "Ctrl+V",
                IsEnabled = pasteItem.IsEnabled
            };
            item.Click += (s, args) =>
            {
                try
                {
                    webView.Focus();
                    keybd_event(VK_CONTROL, 0, 0, 0);
                    keybd_event(VK_V, 0, 0, 0);
                    keybd_event(VK_V, 0, KEYEVENTF_KEYUP, 0);
                    keybd_event(VK_CONTROL, 0, KEYEVENTF_KEYUP, 0);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to execute Paste command via OS key simulation from context menu.");
                }
            };
            contextMenu.Items.Add(item);
        }

        // Add Paste as plain text
        var pasteAsPlainTextItem = new MenuItem
        {
            Header = Valnonia.Messaging.Core.Resources.Strings.ContextMenu_PasteAsPlainText,
            InputGestureText = "Ctrl+Shift+V"
        };
        try
        {
            pasteAsPlainTextItem.IsEnabled = System.Windows.Clipboard.ContainsText();
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Failed to check clipboard text availability for Paste as plain text.");
            pasteAsPlainTextItem.IsEnabled = false;
        }
        pasteAsPlainTextItem.Click += (s, args) =>
        {
            try
            {
                webView.Focus();
                keybd_event(VK_CONTROL, 0, 0, 0);
                keybd_event(VK_SHIFT, 0, 0, 0);
                keybd_event(VK_V, 0, 0, 0);
                keybd_event(VK_V, 0, KEYEVENTF_KEYUP, 0);
                keybd_event(VK_SHIFT, 0, KEYEVENTF_KEYUP, 0);
                keybd_event(VK_CONTROL, 0, KEYEVENTF_KEYUP, 0);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to execute Paste as plain text command via OS key simulation from context menu.");
            }
        };
        contextMenu.Items.Add(pasteAsPlainTextItem);

        // Add Developer controls
        bool hasDevItems = (isDevToolsEnabled && inspectItem != null);
        if (showReload || hasDevItems)
        {
            contextMenu.Items.Add(new Separator());
        }

        if (showReload)
        {
            var reloadItem = new MenuItem
            {
                Header = Valnonia.Messaging.Core.Resources.Strings.ContextMenu_Reload,
                InputGestureText = "Ctrl+R"
            };
            reloadItem.Click += (s, args) =>
            {
                try
                {
                    reloadAction?.Invoke();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to execute reload action from context menu.");
                }
            };
            contextMenu.Items.Add(reloadItem);
        }

        if (hasDevItems)
        {
            var inspectMenuItem = new MenuItem
            {
                Header = Valnonia.Messaging.Core.Resources.Strings.ContextMenu_InspectElement,
                InputGestureText = "Ctrl+Shift+I"
            };
            inspectMenuItem.Click += (s, args) =>
            {
                webView.CoreWebView2.OpenDevToolsWindow();
            };
            contextMenu.Items.Add(inspectMenuItem);
        }
    }

    private static void BuildMenuForText(WebView2 webView, CoreWebView2ContextMenuRequestedEventArgs e, ContextMenu contextMenu, bool isDevToolsEnabled, Action? reloadAction, bool showReload)
    {
        string selectionText = SafeGetSelectionText(e.ContextMenuTarget);
        var copyItem = e.MenuItems.FirstOrDefault(item => item.Name.Equals("copy", StringComparison.OrdinalIgnoreCase));
        var inspectItem = e.MenuItems.FirstOrDefault(item => item.Name.Equals("inspectElement", StringComparison.OrdinalIgnoreCase));

        // 1. Copy
        if (copyItem != null)
        {
            var item = new MenuItem
            {
                Header = Valnonia.Messaging.Core.Resources.Strings.ContextMenu_Copy,
                InputGestureText = "Ctrl+C",
                IsEnabled = copyItem.IsEnabled
            };
            item.Click += (s, args) =>
            {
                try
                {
                    webView.Focus();
                    keybd_event(VK_CONTROL, 0, 0, 0);
                    keybd_event(VK_C, 0, 0, 0);
                    keybd_event(VK_C, 0, KEYEVENTF_KEYUP, 0);
                    keybd_event(VK_CONTROL, 0, KEYEVENTF_KEYUP, 0);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to execute Copy command via OS key simulation from context menu.");
                }
            };
            contextMenu.Items.Add(item);
        }

        // 2. Search with Google
        if (!string.IsNullOrWhiteSpace(selectionText))
        {
            var searchItem = new MenuItem
            {
                Header = Valnonia.Messaging.Core.Resources.Strings.ContextMenu_SearchWithGoogle
            };
            searchItem.Click += (s, args) =>
            {
                try
                {
                    string searchUrl = "https://www.google.com/search?q=" + Uri.EscapeDataString(selectionText);
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = searchUrl,
                        UseShellExecute = true
                    });
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to open Google search in default browser: {Query}", selectionText);
                }
            };
            contextMenu.Items.Add(searchItem);
        }

        // 3. Reload
        if (showReload)
        {
            var reloadItem = new MenuItem
            {
                Header = Valnonia.Messaging.Core.Resources.Strings.ContextMenu_Reload,
                InputGestureText = "Ctrl+R"
            };
            reloadItem.Click += (s, args) =>
            {
                try
                {
                    reloadAction?.Invoke();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to execute reload action from context menu.");
                }
            };
            contextMenu.Items.Add(reloadItem);
        }

        // 4. Inspect element
        if (isDevToolsEnabled && inspectItem != null)
        {
            var inspectMenuItem = new MenuItem
            {
                Header = Valnonia.Messaging.Core.Resources.Strings.ContextMenu_InspectElement,
                InputGestureText = "Ctrl+Shift+I"
            };
            inspectMenuItem.Click += (s, args) =>
            {
                webView.CoreWebView2.OpenDevToolsWindow();
            };
            contextMenu.Items.Add(inspectMenuItem);
        }
    }

    private static void BuildMenuForPage(WebView2 webView, CoreWebView2ContextMenuRequestedEventArgs e, ContextMenu contextMenu, bool isDevToolsEnabled, Action? reloadAction, bool showReload)
    {
        var inspectItem = e.MenuItems.FirstOrDefault(item => item.Name.Equals("inspectElement", StringComparison.OrdinalIgnoreCase));

        // 1. Reload
        if (showReload)
        {
            var reloadItem = new MenuItem
            {
                Header = Valnonia.Messaging.Core.Resources.Strings.ContextMenu_Reload,
                InputGestureText = "Ctrl+R"
            };
            reloadItem.Click += (s, args) =>
            {
                try
                {
                    reloadAction?.Invoke();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to execute reload action from context menu.");
                }
            };
            contextMenu.Items.Add(reloadItem);
        }

        // 2. Inspect element
        if (isDevToolsEnabled && inspectItem != null)
        {
            var inspectMenuItem = new MenuItem
            {
                Header = Valnonia.Messaging.Core.Resources.Strings.ContextMenu_InspectElement,
                InputGestureText = "Ctrl+Shift+I"
            };
            inspectMenuItem.Click += (s, args) =>
            {
                webView.CoreWebView2.OpenDevToolsWindow();
            };
            contextMenu.Items.Add(inspectMenuItem);
        }
    }

    private static string SafeGetSelectionText(CoreWebView2ContextMenuTarget target)
    {
        try
        {
            if (target.Kind == CoreWebView2ContextMenuTargetKind.SelectedText || target.HasSelection)
            {
                return target.SelectionText ?? string.Empty;
            }
        }
        catch (Exception ex)
        {
            Log.Debug(ex, "Failed to safely retrieve context menu target SelectionText.");
        }
        return string.Empty;
    }

    private static string SafeGetLinkUri(CoreWebView2ContextMenuTarget target)
    {
        try
        {
            if (target.HasLinkUri)
            {
                return target.LinkUri ?? string.Empty;
            }
        }
        catch (Exception ex)
        {
            Log.Debug(ex, "Failed to safely retrieve context menu target LinkUri.");
        }
        return string.Empty;
    }
}
