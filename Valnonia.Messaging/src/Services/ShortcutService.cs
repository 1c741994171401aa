/*
 * Wires keyboard shortcuts into a WPF window by pairing static routed commands with window-level
 * command bindings and key bindings. InitializeShortcuts also subscribes raw key handlers for
 * cases a KeyBinding can't express: Escape to leave fullscreen, and a lone Alt press-and-release
 * to toggle a hamburger menu. Some shortcuts are added only for the main window or when optional
 * services are present. The mini-view toggle is debounced through a cancellation token source.
 * RegisterEarlyWindowCommands is static so it can bind Close and Minimize before an instance
 * exists.
 */
using Valnonia.Messaging.Core.Helpers;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Interfaces;
using Valnonia.Messaging.Services.InjectionServices;
using System.Windows;
using System.Windows.Input;

namespace Valnonia.Messaging.Services {
    public class ShortcutService {
        public static readonly RoutedCommand ToggleFullscreenCommand = new RoutedCommand();
        public static readonly RoutedCommand ExitFullscreenCommand = new RoutedCommand();
        public static readonly RoutedCommand RefreshCommand = new RoutedCommand();
        public static readonly RoutedCommand DownloadLogsCommand = new RoutedCommand();
        public static readonly RoutedCommand ZoomInCommand = new RoutedCommand();
        public static readonly RoutedCommand ZoomOutCommand = new RoutedCommand();
        public static readonly RoutedCommand ResetZoomCommand = new RoutedCommand();
        public static readonly RoutedCommand ToggleMiniViewCommand = new RoutedCommand();
        public static readonly RoutedCommand ToggleDevToolsCommand = new RoutedCommand();
        public static readonly RoutedCommand CloseWindowCommand = new RoutedCommand();
        public static readonly RoutedCommand MinimizeWindowCommand = new RoutedCommand();
        public static readonly RoutedCommand SwitchToStableCommand = new RoutedCommand();
        public static readonly RoutedCommand SwitchToDailyCommand = new RoutedCommand();
        public static readonly RoutedCommand PasteAsPlainTextCommand = new RoutedCommand();
        /// <summary>
        /// A mini-view toggle request fires only if no other request arrives within this many
        /// milliseconds.
        /// </summary>
        internal const int MiniViewDebounceDelayMs = 300;

        private readonly Window window;
        private readonly IMenuActionWebView webView;
        private readonly IFullscreenManager fullscreenManager;
        private readonly ITroubleshootingService troubleshootingService;
        private readonly IMiniViewService? miniViewService;
        private readonly IMenuActionDependencies? menuActionService;
        private readonly IAppSettingsService? appSettingsService;
        private readonly bool isMainWindow;
        /// <summary>
        /// Owned by ToggleMiniView. Each call cancels the previous source so that only the latest
        /// pending toggle can run.
        /// </summary>
        private CancellationTokenSource? miniViewDebounceCts;

        /// <summary>
        /// True only while the most recent key down was Alt itself. Any other key down, and every
        /// key up, sets it back to false.
        /// </summary>
        private bool isAltPressedOnly = false;

        public ShortcutService(
            Window window,
            IMenuActionWebView webView,
            IFullscreenManager fullscreenManager,
            ITroubleshootingService troubleshootingService,
            IMiniViewService? miniViewService = null,
            IMenuActionDependencies? menuActionService = null,
            IAppSettingsService? appSettingsService = null,
            bool isMainWindow = false) {

            this.window = window;
            this.webView = webView;
            this.fullscreenManager = fullscreenManager;
            this.troubleshootingService = troubleshootingService;
            this.miniViewService = miniViewService;
            this.menuActionService = menuActionService;
            this.isMainWindow = isMainWindow;
            // With no settings service passed in, it is looked up from the global service
            // provider. It stays null if the provider is null or has no registration, and the
            // handlers below check for that.
            this.appSettingsService = appSettingsService ?? ServiceConfigurator.ServiceProvider?.GetService(typeof(IAppSettingsService)) as IAppSettingsService;
        }
        /// <summary>
        /// Ensures command bindings for Close and Minimize are added as early as possible during window construction.
        /// This MUST be called before the window is shown to prevent WPF from blocking Alt+F4/Alt+Space.
        /// </summary>
        public static void RegisterEarlyWindowCommands(Window window) {
            if(window == null) {
                return;
            }

            // Skipped when the command already has a binding, so calling this twice adds nothing.
            // Because AddShortcut also skips existing bindings, these handlers stay in force for
            // Ctrl+W and Ctrl+M.
            if(!HasCommandBinding(window.CommandBindings, CloseWindowCommand)) {
                window.CommandBindings.Add(new CommandBinding(CloseWindowCommand, (s, e) => window.Close()));
            }
            if(!HasCommandBinding(window.CommandBindings, MinimizeWindowCommand)) {
                window.CommandBindings.Add(new CommandBinding(MinimizeWindowCommand, (s, e) => SystemCommands.MinimizeWindow(window)));
            }
        }
        /// <summary>
        /// Compares commands by reference, which works here because every command is a single
        /// static instance.
        /// </summary>
        private static bool HasCommandBinding(CommandBindingCollection bindings, ICommand command) {
            foreach(var binding in bindings) {
                if(((CommandBinding)binding).Command == command) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Meant to run once per instance: a second call subscribes the key handlers again and adds
        /// another KeyBinding for every shortcut.
        /// </summary>
        public void InitializeShortcuts() {
            window.KeyDown += Window_KeyDown;
            window.PreviewKeyDown += Window_PreviewKeyDown;
            window.PreviewKeyUp += Window_PreviewKeyUp;

            // Define shortcuts
            AddShortcut(ToggleFullscreenCommand, Key.F11, ModifierKeys.None, (s, e) => fullscreenManager.ToggleFullscreen());

            if(this.isMainWindow) {
                // A no-op when no menu action service was supplied.
                AddShortcut(RefreshCommand, Key.R, ModifierKeys.Control, (s, e) => menuActionService?.NavigateToPodUrl());

                if(this.menuActionService != null && this.appSettingsService != null) {
                    // Ctrl+1 acts as "set stable", not a toggle. On a corporate pod with
                    // UseClient2Daily true, it calls ToggleClient2Daily once; pressing it again
                    // sees false and does nothing. Ctrl+2 mirrors this for daily.
                    AddShortcut(SwitchToStableCommand, Key.D1, ModifierKeys.Control, (s, e) => {
                        if(PodUrlHelper.IsCorporatePod(this.appSettingsService.PodUrl)) {
                            if(this.appSettingsService.UseClient2Daily == true) {
                                this.menuActionService.ToggleClient2Daily();
                            }
                        }
                    });
                    // The command already has a binding from the line above, so AddShortcut keeps
                    // that handler and adds only the NumPad1 KeyBinding that routes to it.
                    AddShortcut(SwitchToStableCommand, Key.NumPad1, ModifierKeys.Control, (s, e) => {
                        if(PodUrlHelper.IsCorporatePod(this.appSettingsService.PodUrl)) {
                            if(this.appSettingsService.UseClient2Daily == true) {
                                this.menuActionService.ToggleClient2Daily();
                            }
                        }
                    });
                    AddShortcut(SwitchToDailyCommand, Key.D2, ModifierKeys.Control, (s, e) => {
                        if(PodUrlHelper.IsCorporatePod(this.appSettingsService.PodUrl)) {
                            if(this.appSettingsService.UseClient2Daily == false) {
                                this.menuActionService.ToggleClient2Daily();
                            }
                        }
                    });
                    AddShortcut(SwitchToDailyCommand, Key.NumPad2, ModifierKeys.Control, (s, e) => {
                        if(PodUrlHelper.IsCorporatePod(this.appSettingsService.PodUrl)) {
                            if(this.appSettingsService.UseClient2Daily == false) {
                                this.menuActionService.ToggleClient2Daily();
                            }
                        }
                    });
                }
            }

            // Awaits a completed task when no troubleshooting service exists, so the handler
            // simply returns.
            AddShortcut(DownloadLogsCommand, Key.D, ModifierKeys.Control | ModifierKeys.Shift, async (s, e) => await (troubleshootingService?.DownloadLogsAsync() ?? Task.CompletedTask));
            AddShortcut(ZoomInCommand, Key.OemPlus, ModifierKeys.Control, (s, e) => webView.ZoomIn());
            AddShortcut(ZoomInCommand, Key.Add, ModifierKeys.Control, (s, e) => webView.ZoomIn());
            AddShortcut(ZoomOutCommand, Key.OemMinus, ModifierKeys.Control, (s, e) => webView.ZoomOut());
            AddShortcut(ZoomOutCommand, Key.Subtract, ModifierKeys.Control, (s, e) => webView.ZoomOut());
            AddShortcut(ResetZoomCommand, Key.D0, ModifierKeys.Control, (s, e) => webView.ResetZoom());
            AddShortcut(ResetZoomCommand, Key.NumPad0, ModifierKeys.Control, (s, e) => webView.ResetZoom());
            AddShortcut(ToggleDevToolsCommand, Key.I, ModifierKeys.Control | ModifierKeys.Shift, (s, e) => {
                // With no settings service, the null falls back to true and the dev tools window
                // opens.
                if(appSettingsService?.IsDevToolsEnabled ?? true) {
                    webView.OpenDevToolsWindow();
                }
            });
            // If RegisterEarlyWindowCommands already bound these commands, only the key gesture is
            // added and the earlier handler runs. For minimize, that handler is
            // SystemCommands.MinimizeWindow rather than the WindowState assignment below.
            AddShortcut(CloseWindowCommand, Key.W, ModifierKeys.Control, (s, e) => window.Close());
            AddShortcut(MinimizeWindowCommand, Key.M, ModifierKeys.Control, (s, e) => window.WindowState = WindowState.Minimized);
            // Prefers the menu action service when one is present, and falls back to the web view
            // otherwise.
            AddShortcut(PasteAsPlainTextCommand, Key.V, ModifierKeys.Control | ModifierKeys.Shift, (s, e) => {
                if(menuActionService != null) {
                    menuActionService.PasteAsPlainText();
                } else {
                    webView.PasteAsPlainText();
                }
            });

            // Ctrl+Shift+M is bound only on the main window with a mini-view service; plain Ctrl+M
            // minimizes.
            if(this.isMainWindow && miniViewService != null) {
                AddShortcut(ToggleMiniViewCommand, Key.M, ModifierKeys.Control | ModifierKeys.Shift, (s, e) => ToggleMiniView());
            }
        }

        /// <summary>
        /// The first handler registered for a command stays in force, while each call adds another
        /// KeyBinding. Several gestures can therefore share one command, such as Ctrl+OemPlus and
        /// Ctrl+Add for ZoomIn.
        /// </summary>
        private void AddShortcut(ICommand command, Key key, ModifierKeys modifiers, ExecutedRoutedEventHandler executed) {

            if(!HasCommandBinding(window.CommandBindings, command)) {
                window.CommandBindings.Add(new CommandBinding(command, executed));
            }
            window.InputBindings.Add(new KeyBinding(command, key, modifiers));
        }
        /// <summary>
        /// Escape leaves fullscreen only when the window is fullscreen; the event is not marked
        /// handled in either case.
        /// </summary>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if(e.Key == Key.Escape) {
                if(fullscreenManager.IsFullscreen) {
                    fullscreenManager.ExitFullscreen();
                    return;
                }
            }
        }
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            // While Alt is held, WPF reports Alt as Key.System with the real key in SystemKey, so
            // both forms are checked.
            bool isAlt = e.Key == Key.LeftAlt || e.Key == Key.RightAlt || (e.Key == Key.System && (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt));
            if(isAlt) {
                isAltPressedOnly = true;
            } else {
                isAltPressedOnly = false;
            }
        }
        private void Window_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e) {
            bool isAlt = e.Key == Key.LeftAlt || e.Key == Key.RightAlt || (e.Key == Key.System && (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt));
            // Alt pressed and released alone toggles the menu. In Alt+Tab, the Tab key down clears
            // the flag, so releasing Alt does nothing. Handled is set only when the window
            // implements the menu interface.
            if(isAlt && isAltPressedOnly) {
                if(window is IHamburgerMenuWindow hamburgerWindow) {
                    hamburgerWindow.ToggleHamburgerMenu();
                    e.Handled = true;
                }
            }
            isAltPressedOnly = false;
        }
        /// <summary>
        /// Returns without scheduling anything when the service is absent or the feature is
        /// disabled. Otherwise it decides between activate and deactivate only when the delay ends,
        /// reading IsMiniViewEnabled at that moment.
        /// </summary>
        internal void ToggleMiniView() {
            if(miniViewService == null || !miniViewService.IsMiniViewFeatureEnabled)
                return;

            miniViewDebounceCts?.Cancel();
            miniViewDebounceCts = new CancellationTokenSource();
            var token = miniViewDebounceCts.Token;
            // Two presses 100 ms apart cancel the first delay; the continuation is skipped because
            // of OnlyOnRanToCompletion and the token. Only the second toggles, 300 ms after it.
            // The continuation runs on the caller's synchronization context, so this must be
            // called from a thread that has one, such as the UI thread.
            Task.Delay(MiniViewDebounceDelayMs, token).ContinueWith(_ => {
                if(miniViewService.IsMiniViewEnabled) {
                    miniViewService.DeactivateMiniView();
                } else {
                    miniViewService.ActivateMiniView();
                }
            }, token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
