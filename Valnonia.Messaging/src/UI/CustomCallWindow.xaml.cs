/*
 * A borderless WPF toast for incoming calls that fills its text, buttons and avatar from an
 * ICallNotificationViewModel, hides itself from the taskbar and registers its window handle with a
 * topmost service. The constructor and UpdateFromViewModel both route through UpdateContent, which
 * sets the named XAML elements and then calls UpdateVisualState to apply or clear the flashing
 * border. Five dependency properties mirror the view model, and changing any of them also re-runs
 * UpdateVisualState. The notification display manager drives the display timer: hovering pauses it
 * and leaving restarts it. Every close is first cancelled to play a 200 ms fade-out, and the
 * button handlers report an action string through the view model's callback before closing.
 */
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Valnonia.Messaging.Core.Application.DTOs.Notification;
using Valnonia.Messaging.Core.Enums;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Services;
using Valnonia.Messaging.Services.InjectionServices;
using Valnonia.Messaging.Services.Notification;
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Visibility = System.Windows.Visibility;

namespace Valnonia.Messaging.UI;

public partial class CustomCallWindow : Window, ICustomCallWindow
{
    /// <summary>
    /// All five registered properties share OnVisualStatePropertyChanged, so setting any of them,
    /// even from the constructor, repaints the border; Theme defaults to "light" and Flash to null,
    /// which UpdateVisualState reads as not flashing.
    /// </summary>
    public static readonly DependencyProperty ThemeProperty =
        DependencyProperty.Register(nameof(Theme), typeof(string), typeof(CustomCallWindow),
            new PropertyMetadata("light", OnVisualStatePropertyChanged));

    public static readonly DependencyProperty IsFederatedEnabledProperty =
        DependencyProperty.Register(nameof(IsFederatedEnabled), typeof(bool), typeof(CustomCallWindow),
            new PropertyMetadata(false, OnVisualStatePropertyChanged));

    public static readonly DependencyProperty IsExternalProperty =
        DependencyProperty.Register(nameof(IsExternal), typeof(bool), typeof(CustomCallWindow),
            new PropertyMetadata(false, OnVisualStatePropertyChanged));

    public static readonly DependencyProperty CallTypeProperty =
        DependencyProperty.Register(nameof(CallType), typeof(string), typeof(CustomCallWindow),
            new PropertyMetadata(string.Empty, OnVisualStatePropertyChanged));

    public static readonly DependencyProperty FlashProperty =
        DependencyProperty.Register(nameof(Flash), typeof(bool?), typeof(CustomCallWindow),
            new PropertyMetadata(null, OnVisualStatePropertyChanged));

    [DllImport("user32.dll")]
    private static extern int GetWindowLong(nint hwnd, int index);

    [DllImport("user32.dll")]
    private static extern int SetWindowLong(nint hwnd, int index, int newStyle);

    private const int GWL_EXSTYLE = -20;
    private const int WS_EX_TOOLWINDOW = 0x80; // Hide from taskbar
    private const int WS_EX_APPWINDOW = 0x40000;

    private readonly INotificationDisplayManager notificationDisplayManager;
    private INotificationTopmostService? notificationTopmostService;

    private const int MinCallNotificationDisplayTimeMs = 30000;
    private nint nativeHandle;
    private bool sticky = false;
    private bool isClosing = false; // Re-entrancy guard for async close animation
    private Action<string>? sendCallNotificationCallback;
    /// <summary>
    /// Maps each caller-supplied EventHandler to the wrapper actually attached to the base event,
    /// so removal can find and detach the same wrapper.
    /// </summary>
    private readonly ConcurrentDictionary<EventHandler, SizeChangedEventHandler> sizeChangedHandlers = new();
    private ICallNotificationViewModel callViewData;

    public new event EventHandler? SizeChanged
    {
        add
        {
            // The wrapper drops the SizeChangedEventArgs and passes EventArgs.Empty, so
            // subscribers through this event see only that a resize happened.
            SizeChangedEventHandler handler = (s, _) => value?.Invoke(s, EventArgs.Empty);
            // TryAdd fails for a delegate already present, so adding the same handler twice
            // attaches it only once, and one remove then detaches it.
            if (sizeChangedHandlers.TryAdd(value, handler))
            {
                base.SizeChanged += handler;
            }
        }

        remove
        {
            if (sizeChangedHandlers.TryRemove(value, out var handler))
            {
                base.SizeChanged -= handler;
            }
        }
    }

    void IAnimatableNotification.PauseTimer() => notificationDisplayManager.PauseTimer(this);

    void IAnimatableNotification.ResumeTimer(bool reset) => notificationDisplayManager.ResumeTimer(this, reset);

    public string Theme
    {
        get => (string)GetValue(ThemeProperty);
        set => SetValue(ThemeProperty, value);
    }

    public bool IsFederatedEnabled
    {
        get => (bool)GetValue(IsFederatedEnabledProperty);
        set => SetValue(IsFederatedEnabledProperty, value);
    }

    public bool IsExternal
    {
        get => (bool)GetValue(IsExternalProperty);
        set => SetValue(IsExternalProperty, value);
    }

    public string CallType
    {
        get => (string)GetValue(CallTypeProperty);
        set => SetValue(CallTypeProperty, value);
    }

    public bool? Flash
    {
        get => (bool?)GetValue(FlashProperty);
        set => SetValue(FlashProperty, value);
    }

    public string ToastId { get; private set; }

    public ICallNotificationViewModel ViewModel => callViewData;

    public int? DisplayTime
    {
        get
        {
            // A null DisplayTime counts as 0, so it and any value below the minimum become 30000
            // and are logged; for example 5000 yields 30000 while 45000 is returned unchanged.
            var time = callViewData.DisplayTime ?? 0;
            if (time < MinCallNotificationDisplayTimeMs)
            {
                Log.Information("Enforcing minimum display time of {MinTime}ms for call {CallId} (requested: {ReqTime}ms)", MinCallNotificationDisplayTimeMs, ToastId, time);
                return MinCallNotificationDisplayTimeMs;
            }
            return time;
        }
    }

    private static string GetSafeInitial(string name)
    {
        // Blank or whitespace-only names fall back to the letter "S", which is also the avatar
        // fallback used in UpdateContent.
        if (string.IsNullOrWhiteSpace(name)) return "S";
        try
        {
            // Taking the first text element rather than the first char keeps a surrogate pair or a
            // base letter with combining marks whole; for "  Ana" this returns "A".
            return new StringInfo(name.Trim()).SubstringByTextElements(0, 1);
        }
        catch
        {
            // If the text-element split throws, the first UTF-16 char of the trimmed name is used
            // instead.
            return name.Trim().Substring(0, 1);
        }
    }

    public CustomCallWindow(ICallNotificationViewModel callViewData, INotificationDisplayManager notificationDisplayManager)
    {
        // The named elements that UpdateContent and UpdateVisualState write to exist only after
        // InitializeComponent, so it has to run first.
        InitializeComponent();
        this.notificationDisplayManager = notificationDisplayManager;
        DataContext = this;

        // The callback is kept separately so the button handlers can report through it;
        // UpdateFromViewModel replaces it when the window is reused.
        this.sendCallNotificationCallback = callViewData.sendCallNotificationCallback;

        this.callViewData = callViewData;
        ToastId = callViewData.Id.ToString();
        // callViewData is assigned before these setters because each one triggers
        // UpdateVisualState, which reads it.
        Theme = callViewData.Theme;

        IsFederatedEnabled = callViewData.IsFederatedEnabled ?? false;
        IsExternal = callViewData.IsExternal;
        Flash = callViewData.Flash;
        CallType = callViewData.CallType ?? string.Empty;

        // UpdateContent sets these same properties again from the view model and finishes with its
        // own UpdateVisualState call.
        UpdateContent(callViewData);

        MouseEnter += ToastWindow_MouseEnter;
        MouseLeave += ToastWindow_MouseLeave;

        // Subscribe to Loaded to trigger animation
        Opacity = 0;
        // The window starts fully transparent and fades to opacity 1 over 200 ms once loaded,
        // mirroring the fade-out in OnWindowClosing.
        Loaded += (s, e) =>
        {
            var animation = new DoubleAnimation(1, TimeSpan.FromMilliseconds(200));
            BeginAnimation(OpacityProperty, animation);
        };

        // Routing every close through OnWindowClosing lets the fade-out run before the window
        // actually goes away.
        Closing += OnWindowClosing;
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        // The native handle first exists here, so the extended-style change and the topmost
        // registration cannot happen in the constructor.
        var hwnd = new WindowInteropHelper(this).Handle;

        // The current extended style is read, adjusted and written back so that only the two
        // taskbar-related bits change.
        int exStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
        // Modify exStyle: Remove appwindow style, Add toolwindow style
        exStyle &= ~WS_EX_APPWINDOW;
        exStyle |= WS_EX_TOOLWINDOW;
        SetWindowLong(hwnd, GWL_EXSTYLE, exStyle);

        nativeHandle = hwnd;
        // The service is resolved from the global provider on first use; if the provider or
        // service is missing, the window is simply not registered.
        notificationTopmostService ??= ServiceConfigurator.ServiceProvider?.GetService<INotificationTopmostService>();
        notificationTopmostService?.RegisterNotification(hwnd);
    }

    protected override void OnClosed(EventArgs e)
    {
        // The handle is stored only in OnSourceInitialized, so a window closed before it got a
        // handle has nothing to unregister.
        if (nativeHandle != IntPtr.Zero)
        {
            notificationTopmostService?.UnregisterNotification(nativeHandle);
        }

        base.OnClosed(e);
    }

    public void UpdateContent(ICallNotificationViewModel callViewData)
    {
        // A null Sticky counts as false; the flag is refreshed on every update.
        sticky = callViewData.Sticky ?? false;

        this.callViewData = callViewData;
        // Call types are compared in upper case, so "room", "Room" and "ROOM" all match; a null
        // type becomes empty and falls into the one-to-one path.
        var callTypeStr = callViewData.CallType?.ToUpperInvariant() ?? string.Empty;
        var isRoomCall = callTypeStr == "ROOM";
        // ROOM counts as a group call, so rooms also get the Join label and the group secondary
        // text, and later lose the third line.
        var isGroupCall = callTypeStr == "GC" || callTypeStr == "MULTIPARTY" || isRoomCall;

        // A supplied title wins; otherwise room calls read "Meeting started" and all others
        // "Incoming call".
        CallHeaderTextBlock.Text = !string.IsNullOrEmpty(callViewData.Title)
            ? callViewData.Title
            : (isRoomCall ? "Meeting started" : "Incoming call");

        // Primary text falls back to the caller name and then the number, and any "[PHONE]" marker
        // is removed before trimming.
        var rawPrimaryText = !string.IsNullOrEmpty(callViewData.PrimaryText)
            ? callViewData.PrimaryText
            : !string.IsNullOrEmpty(callViewData.CallerName) ? callViewData.CallerName : callViewData.CallerNumber;
        TitleTextBlock.Text = rawPrimaryText?.Replace("[PHONE]", "")?.Trim() ?? string.Empty;

        var isExternal = callViewData.IsExternal;
        var isFederatedEnabled = callViewData.IsFederatedEnabled ?? false;
        var shouldDisplayBadge = callViewData.ShouldDisplayBadge ?? true;

        // The federated layout is checked before the group layout, so a federated group call uses
        // the federated lines.
        if (isFederatedEnabled)
        {
            // The number goes on the second line only when a name exists, because without a name
            // the number is already the primary text.
            SecondaryTextBlock.Text = !string.IsNullOrEmpty(callViewData.CallerName) ? callViewData.CallerNumber : string.Empty;
            ThirdLineTextBlock.Text = !string.IsNullOrEmpty(callViewData.FederationCallTypeText) ? callViewData.FederationCallTypeText : "SMS & Voice";

            PhoneIconPath.Visibility = callViewData.IsPhone == true ? Visibility.Visible : Visibility.Collapsed;
            TertiaryCompanyIcon.Visibility = Visibility.Collapsed;
        }
        else if (isGroupCall)
        {
            // Explicit secondary text wins; otherwise the line reads "Started by " plus the caller
            // name, or stays empty when there is no name.
            SecondaryTextBlock.Text = !string.IsNullOrEmpty(callViewData.SecondaryText) ? callViewData.SecondaryText : (!string.IsNullOrEmpty(callViewData.CallerName) ? "Started by " + callViewData.CallerName : string.Empty);
            ThirdLineTextBlock.Text = callViewData.Company;
            PhoneIconPath.Visibility = Visibility.Collapsed;
            TertiaryCompanyIcon.Visibility = Visibility.Collapsed;
        }
        else
        {
            SecondaryTextBlock.Text = callViewData.SecondaryText ?? string.Empty;
            ThirdLineTextBlock.Text = callViewData.Company;
            PhoneIconPath.Visibility = Visibility.Collapsed;

            // The company icon is shown only when there is a company name and the icon URL parses
            // as absolute; a relative or malformed URL collapses it.
            if (!string.IsNullOrEmpty(callViewData.Company) && !string.IsNullOrEmpty(callViewData.CompanyIconUrl) && Uri.TryCreate(callViewData.CompanyIconUrl, UriKind.Absolute, out var compUri))
            {
                TertiaryCompanyIcon.Source = new System.Windows.Media.Imaging.BitmapImage(compUri);
                TertiaryCompanyIcon.Visibility = Visibility.Visible;
            }
            else
            {
                TertiaryCompanyIcon.Visibility = Visibility.Collapsed;
            }
        }

        // Lines left empty by any branch are collapsed so they take up no height in the layout.
        SecondaryTextBlock.Visibility = string.IsNullOrEmpty(SecondaryTextBlock.Text) ? Visibility.Collapsed : Visibility.Visible;
        ThirdLineTextBlock.Visibility = string.IsNullOrEmpty(ThirdLineTextBlock.Text) ? Visibility.Collapsed : Visibility.Visible;

        ExtBadgeBorder.Visibility = isExternal ? Visibility.Visible : Visibility.Collapsed;

        DefaultLogoViewbox.Visibility = shouldDisplayBadge ? Visibility.Visible : Visibility.Collapsed;
        OverlayIconContainer.Visibility = shouldDisplayBadge ? Visibility.Visible : Visibility.Collapsed;

        // These setters copy the values back into the dependency properties, and each change
        // re-runs UpdateVisualState with the stored data.
        IsFederatedEnabled = isFederatedEnabled;
        IsExternal = isExternal;
        Flash = callViewData.Flash;
        Theme = callViewData.Theme;
        CallType = callTypeStr;

        var localizationManager = ServiceConfigurator.ServiceProvider?.GetService<ILocalizationManager>();

        // Button text comes from the view model if given, else from the localized string, else
        // from the literal, and is always upper-cased; a null localized string also falls back to
        // the literal.
        DeclineButton.Content = (!string.IsNullOrEmpty(callViewData.RejectButtonText) ? callViewData.RejectButtonText : (localizationManager?.GetString("CustomCallWindow_Decline_Button") ?? "DECLINE")).ToUpperInvariant();
        if (isGroupCall)
        {
            AcceptButton.Content = (!string.IsNullOrEmpty(callViewData.AcceptButtonText) ? callViewData.AcceptButtonText : (localizationManager?.GetString("CustomCallWindow_Join_Button") ?? "JOIN")).ToUpperInvariant();
        }
        else
        {
            AcceptButton.Content = (!string.IsNullOrEmpty(callViewData.AcceptButtonText) ? callViewData.AcceptButtonText : (localizationManager?.GetString("CustomCallWindow_Accept_Button") ?? "ACCEPT")).ToUpperInvariant();
        }

        // This runs after the visibility pass above, so a room call's third line stays hidden even
        // when a company is set.
        if (isRoomCall)
        {
            ThirdLineTextBlock.Text = string.Empty;
            ThirdLineTextBlock.Visibility = Visibility.Collapsed;
        }

        #region Avatar Handling
        var iconUrl = callViewData.Icon;
        // A URL ending in the default avatar path, or one that is not absolute, is treated as no
        // picture so initials are shown instead of a generic image or the previous caller's.
        var hasRealIcon = !string.IsNullOrEmpty(iconUrl) &&
                          !iconUrl.EndsWith("/avatars/static/150/default.png", StringComparison.OrdinalIgnoreCase) &&
                          Uri.TryCreate(iconUrl, UriKind.Absolute, out _);

        // A federated call without a caller name shows the generic user shape instead of initials
        // or a picture.
        if (string.IsNullOrEmpty(callViewData.CallerName) && isFederatedEnabled)
        {
            AvatarBorder.Style = (Style)FindResource("PlaceholderAvatarBorderStyle");
            AvatarImageBrush.ImageSource = null;

            AvatarImageContainer.Visibility = Visibility.Collapsed;
            AvatarInitialsTextBlock.Visibility = Visibility.Collapsed;
            DefaultUserPath.Visibility = Visibility.Visible;
        }
        else if (!hasRealIcon || isFederatedEnabled)
        {
            // Federated calls land here even with a usable icon URL, so they always show text
            // instead of a picture.
            AvatarBorder.Style = (Style)FindResource("PlaceholderAvatarBorderStyle");
            AvatarImageBrush.ImageSource = null;

            AvatarImageContainer.Visibility = Visibility.Collapsed;
            DefaultUserPath.Visibility = Visibility.Collapsed;

            string textToDisplay;
            // For two-party group types, secondary text starting with "+" (a phone number) is
            // shown in the avatar as is; otherwise the placeholder text, or "S".
            if (callTypeStr == "GC" || callTypeStr == "MULTIPARTY")
            {
                if (!string.IsNullOrEmpty(callViewData.SecondaryText) && callViewData.SecondaryText.StartsWith("+"))
                {
                    textToDisplay = callViewData.SecondaryText!;
                }
                else if (!string.IsNullOrEmpty(callViewData.ProfilePlaceHolderText))
                {
                    textToDisplay = callViewData.ProfilePlaceHolderText!;
                }
                else
                {
                    textToDisplay = "S";
                }
            }
            else
            {
                // A placeholder made of one high surrogate is only half of a character, so it is
                // treated as missing and the initial is derived instead.
                var isPlaceholderEmoji = !string.IsNullOrEmpty(callViewData.ProfilePlaceHolderText) &&
                                         callViewData.ProfilePlaceHolderText!.Length == 1 &&
                                         char.IsHighSurrogate(callViewData.ProfilePlaceHolderText![0]);

                if (string.IsNullOrEmpty(callViewData.ProfilePlaceHolderText) || isPlaceholderEmoji)
                {
                    // GetSafeInitial handles a null or blank name by returning "S".
                    textToDisplay = GetSafeInitial(!string.IsNullOrEmpty(callViewData.PrimaryText) ? callViewData.PrimaryText! : callViewData.CallerName!);
                }
                else
                {
                    textToDisplay = callViewData.ProfilePlaceHolderText!;
                }
            }

            AvatarInitialsTextBlock.Text = textToDisplay.ToUpperInvariant();
            AvatarInitialsTextBlock.Visibility = Visibility.Visible;

            // Longer avatar text gets a smaller font: length 2 uses 32, 5 uses 16, 10 uses 12 and
            // 14 uses 10.
            if (textToDisplay.Length > 3)
            {
                AvatarInitialsTextBlock.FontSize = textToDisplay.Length > 12 ? 10 : (textToDisplay.Length > 8 ? 12 : 16);
            }
            else
            {
                AvatarInitialsTextBlock.FontSize = 32;
            }
        }
        else if (Uri.TryCreate(iconUrl, UriKind.Absolute, out var uriResult))
        {
            // Reached only when hasRealIcon held and the call is not federated, so the image is
            // loaded from the parsed URL.
            AvatarBorder.Style = (Style)FindResource("AvatarBorderStyle");

            var bitmap = new System.Windows.Media.Imaging.BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = uriResult;
            // On a failed download the avatar reverts to the placeholder style and shows "S",
            // marshalled through the window's dispatcher.
            bitmap.DownloadFailed += (s, e) => Dispatcher.Invoke(() =>
            {
                AvatarBorder.Style = (Style)FindResource("PlaceholderAvatarBorderStyle");
                AvatarImageContainer.Visibility = Visibility.Collapsed;
                AvatarInitialsTextBlock.Visibility = Visibility.Visible;
                AvatarInitialsTextBlock.Text = "S";
            });
            bitmap.EndInit();

            // The image is shown straight away; the DownloadFailed handler replaces it if loading
            // fails later.
            AvatarImageBrush.ImageSource = bitmap;
            AvatarImageContainer.Visibility = Visibility.Visible;
            AvatarInitialsTextBlock.Visibility = Visibility.Collapsed;
            DefaultUserPath.Visibility = Visibility.Collapsed;
        }
        #endregion

        // The incoming data is passed explicitly so the border reflects this update.
        UpdateVisualState(callViewData);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // Reapplies the border once the window has loaded.
        UpdateVisualState(callViewData);
    }

    public void AnimateTo(double newTop)
    {
        // Sets Top directly, so the move takes effect at once.
        Top = newTop;
    }

    public void UpdateFromViewModel(ICallNotificationViewModel viewModel)
    {
        // The buttons and CloseToast act on the call now shown, not the one the window opened
        // with.
        this.sendCallNotificationCallback = viewModel.sendCallNotificationCallback;
        ToastId = viewModel.Id.ToString();
        UpdateContent(viewModel);
    }

    bool IWindow.Activate()
    {
        return Activate();
    }

    #region IWindow Implementation

    /// <summary>
    /// These casts convert by numeric value, so they give the right state only while the Core enums
    /// use the same numbers as the WPF enums.
    /// </summary>
    Valnonia.Messaging.Core.Enums.WindowState IWindow.WindowState { get => (Valnonia.Messaging.Core.Enums.WindowState)WindowState; set => WindowState = (System.Windows.WindowState)value; }
    Valnonia.Messaging.Core.Enums.Visibility IWindow.Visibility { get => (Valnonia.Messaging.Core.Enums.Visibility)Visibility; set => Visibility = (Visibility)value; }
    object? IWindow.Tag { get => Tag; set => Tag = value; }
    double IWindow.Width { get => Width; set => Width = value; }
    double IWindow.Height { get => Height; set => Height = value; }
    bool IWindow.IsActive => IsActive;
    bool IWindow.Topmost { get => Topmost; set => Topmost = value; }
    event EventHandler? IAnimatableNotification.Closed { add => Closed += value; remove => Closed -= value; }
    double IAnimatableNotification.ActualHeight => base.ActualHeight;
    double IAnimatableNotification.Width => base.Width;
    double IAnimatableNotification.Left { get => Left; set => Left = value; }

    void IWindow.Show() => Show();

    void IWindow.Hide() => Hide();

    void IWindow.Close() => Close();

    void IAnimatableNotification.Show() => Show();

    void IAnimatableNotification.Activate() => Activate();

    void IAnimatableNotification.Close() => Close();
    #endregion


    /// <summary>
    /// Each button handler closes the window after reporting its action, which starts the fade-out
    /// in OnWindowClosing.
    /// </summary>
    private void AcceptButton_Click(object sender, RoutedEventArgs e)
    {
        // The callback comes from the view model and is not null-checked; each button reports its
        // own action string before closing, and no button reports once the window is closing.
        if (isClosing) return;
        sendCallNotificationCallback.Invoke("notification-accept");
        Close();
    }

    private void DeclineButton_Click(object sender, RoutedEventArgs e)
    {
        if (isClosing) return;
        sendCallNotificationCallback.Invoke("notification-reject");
        Close();
    }

    private void Toast_Click(object sender, RoutedEventArgs e)
    {
        if (isClosing) return;
        sendCallNotificationCallback.Invoke("notification-clicked");
        Close();
    }

    /// <summary>
    /// Hovering pauses the display manager's timer so the toast stays while the pointer is over it.
    /// </summary>
    private void ToastWindow_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
    {
        ((IAnimatableNotification)this).PauseTimer();
    }

    /// <summary>
    /// Passing true resumes with a reset, so the toast gets its full display time again after the
    /// pointer leaves.
    /// </summary>
    private void ToastWindow_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
    {
        ((IAnimatableNotification)this).ResumeTimer(true);
    }

    private void OnWindowClosing(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        if (isClosing) return; // Re-entrancy guard: allow the close after animation
        // The first close request is cancelled and the flag set, so clicks and further close
        // requests during the fade are ignored.
        e.Cancel = true;
        isClosing = true; // Prevent further UI interactions and close event dispatch

        var animation = new DoubleAnimation(0, TimeSpan.FromMilliseconds(200));
        // When the 200 ms fade finishes, Close runs again; isClosing is now true, so this handler
        // returns without cancelling and the window closes.
        animation.Completed += (s, _) => Close();
        BeginAnimation(OpacityProperty, animation);
    }

    private static void OnVisualStatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // The static callback is invoked without override data, so UpdateVisualState reads the
        // stored view model first and the properties only where it gives null.
        if (d is CustomCallWindow window)
        {
            window.UpdateVisualState();
        }
    }

    private void UpdateVisualState(ICallNotificationViewModel? overrideData = null)
    {
        // Clearing the local values lets the XAML styles set the border and background again
        // before any flash brushes are applied.
        MainBorder.ClearValue(Border.BackgroundProperty);
        MainBorder.ClearValue(Border.BorderBrushProperty);

        var targetData = overrideData ?? callViewData;
        // View model values win over the dependency properties; Flash falls back to the property
        // and then to false, while IsExternal, being non-nullable, comes from the data whenever
        // data exists.
        var flash = targetData?.Flash ?? Flash ?? false;
        var theme = targetData?.Theme ?? Theme;
        var isFederated = targetData?.IsFederatedEnabled ?? IsFederatedEnabled;
        var isExt = targetData?.IsExternal ?? IsExternal;

        if (flash)
        {
            // New brushes are created on each update so the two animations run on objects that
            // belong only to this window's border.
            var backgroundBrush = new SolidColorBrush();
            var borderBrush = new SolidColorBrush();
            MainBorder.Background = backgroundBrush;
            MainBorder.BorderBrush = borderBrush;
            FlashingAnimationService.ApplyAnimation(theme, false, isExt, isFederated, backgroundBrush, "background", SolidColorBrush.ColorProperty);
            FlashingAnimationService.ApplyAnimation(theme, false, isExt, isFederated, borderBrush, "border", SolidColorBrush.ColorProperty);
        }
        else
        {
            // Without flashing, the avatar background is cleared as well so its styled value
            // applies.
            AvatarBorder.ClearValue(Border.BackgroundProperty);
        }
    }


}
