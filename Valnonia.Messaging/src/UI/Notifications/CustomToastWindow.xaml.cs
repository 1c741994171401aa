/*
 * Shows one message toast that fades in when loaded and fades out when closed. UpdateContent fills
 * the title, sanitized body, icon, reply box and theme colours from a toast view model, and can be
 * called again to replace them. The display timer lives in the display manager: hovering pauses it
 * through the explicit IAnimatableNotification methods, and DisplayTime tells it how long to wait.
 * The native window handle is registered with the topmost service once it exists and unregistered
 * after the window closes. The first Close is cancelled to run the fade-out, and the animation's
 * own Close then finishes the job.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Serilog;
using Valnonia.Messaging.Core.Application.DTOs.Notification;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Services;
using Valnonia.Messaging.Services.Notification;
using Valnonia.Messaging.Services.Text;
using Visibility = System.Windows.Visibility;

namespace Valnonia.Messaging.UI.Notifications;

/// <summary>
/// A message toast: title, body, icon and, when the toast allows it, a reply box. The content is
/// set through UpdateContent, which also replaces it when a toast with the same tag arrives.
/// </summary>
public partial class CustomToastWindow : Window, ICustomToastWindow
{
    private static readonly ILogger Logger = Log.ForContext<CustomToastWindow>();

    /// <summary>
    /// Fallback for DisplayTime when the toast gives no positive value: DisplayTime null or 0 gives
    /// 5000, 3000 gives 3000, and Sticky true gives null whatever DisplayTime holds.
    /// </summary>
    private const int DefaultDisplayTimeMs = 5000;
    private const string LightBorderColor = "#FFD0D0D0";
    private const string DarkBorderColor = "#FF4A4D52";

    private readonly INotificationDisplayManager notificationDisplayManager;
    private readonly ITextSanitizerService textSanitizerService;
    private readonly INotificationTopmostService notificationTopmostService;
    /// <summary>
    /// Keys are the interface subscribers and values are the wrappers attached to the base event.
    /// Because TryAdd refuses an existing key, subscribing the same delegate twice attaches only
    /// one wrapper, so a single remove fully detaches it.
    /// </summary>
    private readonly ConcurrentDictionary<EventHandler, SizeChangedEventHandler> sizeChangedHandlers = new();
    /// <summary>
    /// Stays zero until OnSourceInitialized runs, and OnClosed skips unregistering while it is
    /// still zero.
    /// </summary>
    private nint nativeHandle;
    private bool isClosing = false; // Re-entrancy guard for async close animation

    public CustomToastWindow(
        INotificationDisplayManager notificationDisplayManager,
        ITextSanitizerService textSanitizerService,
        INotificationTopmostService notificationTopmostService)
    {
        InitializeComponent();
        this.notificationDisplayManager = notificationDisplayManager;
        this.textSanitizerService = textSanitizerService;
        this.notificationTopmostService = notificationTopmostService;

        MouseEnter += ToastWindow_MouseEnter;
        MouseLeave += ToastWindow_MouseLeave;

        // The fade-in animation has no From value, so it runs from this 0 to 1 over 200 ms.
        Opacity = 0;
        Loaded += (s, e) => BeginAnimation(OpacityProperty, new DoubleAnimation(1, TimeSpan.FromMilliseconds(200)));

        // Every close path goes through this handler, so each one gets the fade-out: the close
        // button, a click, a sent reply and the interface Close methods.
        Closing += OnWindowClosing;
    }

    public new event EventHandler? SizeChanged
    {
        add
        {
            // Same wrapping as CustomCallWindow: callers of the interface event get
            // EventArgs.Empty, and remove finds the wrapper by the original delegate.
            SizeChangedEventHandler handler = (s, _) => value?.Invoke(s, EventArgs.Empty);
            // The null check is needed because ConcurrentDictionary throws on a null key.
            if (value != null && sizeChangedHandlers.TryAdd(value, handler))
            {
                base.SizeChanged += handler;
            }
        }

        remove
        {
            if (value != null && sizeChangedHandlers.TryRemove(value, out var handler))
            {
                base.SizeChanged -= handler;
            }
        }
    }

    /// <summary>
    /// Stays null until UpdateContent runs. DisplayTime, SendReply and Toast_Click all dereference
    /// it, so the factory calls UpdateContent straight after resolving the window.
    /// </summary>
    public IToastNotificationViewModel Toast { get; private set; } = null!;

    public string ToastId { get; private set; } = string.Empty;

    /// <summary>
    /// Null for a sticky toast, which stays until it is closed.
    /// </summary>
    public int? DisplayTime => Toast.Sticky == true ? null : Toast.DisplayTime is > 0 and int time ? time : DefaultDisplayTimeMs;

    public void UpdateContent(IToastNotificationViewModel toast)
    {
        Toast = toast;
        ToastId = toast.Id.ToString();

        TitleTextBlock.Text = toast.Title ?? string.Empty;
        BodyTextBlock.Text = textSanitizerService.Sanitize(toast.Body ?? string.Empty);
        // Visibility is decided from the sanitized text, so a body that sanitizes to empty is
        // hidden too and the title stands alone.
        BodyTextBlock.Visibility = string.IsNullOrEmpty(BodyTextBlock.Text) ? Visibility.Collapsed : Visibility.Visible;
        ReplyGrid.Visibility = toast.HasReply ? Visibility.Visible : Visibility.Collapsed;

        SetIcon(toast.Icon);
        // Both run on every update, so replacing a toast's content also replaces its icon and
        // gives it fresh brushes.
        ApplyTheme(toast);
    }

    /// <summary>
    /// Top is set directly, so the window jumps to its new position with no animation.
    /// </summary>
    public void AnimateTo(double newTop)
    {
        Top = newTop;
    }

    /// <summary>
    /// The window passes itself so the display manager knows which toast's timer to act on.
    /// </summary>
    void IAnimatableNotification.PauseTimer() => notificationDisplayManager.PauseTimer(this);

    void IAnimatableNotification.ResumeTimer(bool reset) => notificationDisplayManager.ResumeTimer(this, reset);

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        // A window has no handle before this point, which is why registration cannot happen in the
        // constructor.
        nativeHandle = new WindowInteropHelper(this).Handle;
        notificationTopmostService.RegisterNotification(nativeHandle);
    }

    protected override void OnClosed(EventArgs e)
    {
        if (nativeHandle != IntPtr.Zero)
        {
            notificationTopmostService.UnregisterNotification(nativeHandle);
        }

        base.OnClosed(e);
    }

    #region IWindow Implementation

    Valnonia.Messaging.Core.Enums.WindowState IWindow.WindowState { get => (Valnonia.Messaging.Core.Enums.WindowState)WindowState; set => WindowState = (System.Windows.WindowState)value; }
    Valnonia.Messaging.Core.Enums.Visibility IWindow.Visibility { get => (Valnonia.Messaging.Core.Enums.Visibility)Visibility; set => Visibility = (Visibility)value; }
    object IWindow.Tag { get => Tag; set => Tag = value; }
    double IWindow.Width { get => Width; set => Width = value; }
    double IWindow.Height { get => Height; set => Height = value; }
    bool IWindow.IsActive => IsActive;
    bool IWindow.Topmost { get => Topmost; set => Topmost = value; }
    event EventHandler? IAnimatableNotification.Closed { add => Closed += value; remove => Closed -= value; }
    double IAnimatableNotification.ActualHeight => base.ActualHeight;
    double IAnimatableNotification.Width => base.Width;
    double IAnimatableNotification.Left { get => Left; set => Left = value; }

    bool IWindow.Activate() => Activate();

    void IWindow.Show() => Show();

    void IWindow.Hide() => Hide();

    void IWindow.Close() => Close();

    void IAnimatableNotification.Show() => Show();

    void IAnimatableNotification.Activate() => Activate();

    void IAnimatableNotification.Close() => Close();
    #endregion

    private void SetIcon(string? icon)
    {
        // The old icon is cleared first, so replacement content with no icon or an unusable one
        // shows none instead of the previous image.
        IconImage.Source = null;
        IconImage.Visibility = Visibility.Collapsed;
        if (string.IsNullOrEmpty(icon)) return;

        try
        {
            var bitmap = new BitmapImage();
            // A data URL ("data:image/png;base64,...") carries the image itself; anything else
            // must be an absolute URL.
            if (icon.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
            {
                bitmap.BeginInit();
                // Everything after the first comma is decoded as base64. With no comma, IndexOf
                // returns -1, so the slice starts at 0 and the whole string is decoded;
                // FromBase64String then throws, and the catch below logs it.
                bitmap.StreamSource = new MemoryStream(Convert.FromBase64String(icon[(icon.IndexOf(',') + 1)..]));
                // OnLoad reads the whole stream during EndInit, so the image does not depend on
                // the stream afterwards.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
            }
            else if (Uri.TryCreate(icon, UriKind.Absolute, out var uri))
            {
                bitmap.BeginInit();
                // A URL source can load asynchronously, so its failures arrive through the event
                // handlers below, not the catch.
                bitmap.UriSource = uri;
            }
            else
            {
                // A string that is neither a data URL nor an absolute URL leaves the icon hidden
                // and is not logged.
                return;
            }

            // Dispatcher.Invoke makes sure the image is hidden on the UI thread, whichever thread
            // raises the event.
            bitmap.DownloadFailed += (s, e) => Dispatcher.Invoke(() => IconImage.Visibility = Visibility.Collapsed);
            bitmap.DecodeFailed += (s, e) => Dispatcher.Invoke(() => IconImage.Visibility = Visibility.Collapsed);
            bitmap.EndInit();

            IconImage.Source = bitmap;
            IconImage.Visibility = Visibility.Visible;
        }
        catch (Exception ex)
        {
            Logger.Warning(ex, "Failed to load the icon of toast {ToastId}.", ToastId);
        }
    }

    private void ApplyTheme(IToastNotificationViewModel toast)
    {
        // Any theme other than "dark", null included, is shown light.
        var isDark = string.Equals(toast.Theme, "dark", StringComparison.OrdinalIgnoreCase);
        var theme = isDark ? "dark" : "light";

        Foreground = isDark ? Brushes.White : Brushes.Black;
        CloseButton.Foreground = Foreground;

        // New brushes each time, so a flash never animates a brush another toast uses.
        var backgroundBrush = new SolidColorBrush(ToColor(isDark ? FlashingAnimationService.DarkThemeAmbientBackground : FlashingAnimationService.LightThemeAmbientBackground));
        var borderBrush = new SolidColorBrush(ToColor(isDark ? DarkBorderColor : LightBorderColor));
        MainBorder.Background = backgroundBrush;
        MainBorder.BorderBrush = borderBrush;

        // Only an explicit true flashes; null or false keeps the static colours set above.
        if (toast.Flash == true)
        {
            FlashingAnimationService.ApplyAnimation(theme, false, false, false, backgroundBrush, "background", SolidColorBrush.ColorProperty);
            FlashingAnimationService.ApplyAnimation(theme, false, false, false, borderBrush, "border", SolidColorBrush.ColorProperty);
        }
    }

    private static Color ToColor(string color) => (Color)ColorConverter.ConvertFromString(color);

    private void SendReply()
    {
        var replyText = ReplyTextBox.Text;
        // A reply that is empty or only whitespace is ignored and the toast stays open.
        if (string.IsNullOrWhiteSpace(replyText)) return;

        // The callback runs before the window closes; when OnReply is null the toast still closes.
        Toast.OnReply?.Invoke(replyText);
        Close();
    }

    private void Toast_Click(object sender, MouseButtonEventArgs e)
    {
        // When OnClickAction is null, the click still closes the toast.
        Toast.OnClickAction?.Invoke();
        Close();
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void ReplyButton_Click(object sender, RoutedEventArgs e)
    {
        SendReply();
    }

    private void ReplyTextBox_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            // Marking the key handled stops Enter from being processed any further once the reply
            // is sent.
            e.Handled = true;
            SendReply();
        }
    }

    private void ToastWindow_MouseEnter(object sender, MouseEventArgs e)
    {
        ((IAnimatableNotification)this).PauseTimer();
    }

    private void ToastWindow_MouseLeave(object sender, MouseEventArgs e)
    {
        // A half-typed reply keeps the toast open after the mouse leaves.
        if (ReplyTextBox.IsKeyboardFocusWithin) return;

        ((IAnimatableNotification)this).ResumeTimer(true);
    }

    private void OnWindowClosing(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        // The first Closing is cancelled to fade out; the animation's Completed closes again and
        // this flag lets that pass through.
        if (isClosing) return;
        e.Cancel = true;
        isClosing = true;

        // With no From value, the fade starts at the current opacity, which may be partway through
        // the fade-in, and reaches 0 after 200 ms.
        var animation = new DoubleAnimation(0, TimeSpan.FromMilliseconds(200));
        // This second Close raises Closing again. Since isClosing is now true, the close goes
        // through, and OnClosed then unregisters the handle.
        animation.Completed += (s, _) => Close();
        BeginAnimation(OpacityProperty, animation);
    }
}
