using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Core.Resources;
using Valnonia.Messaging.Core.Services;
using Valnonia.Messaging.Services;

namespace Valnonia.Messaging.UI;

/// <summary>
/// Interaction logic for AboutWindow.xaml.
/// </summary>
public partial class AboutWindow : Window
{
    private static readonly ILogger Logger = Log.ForContext<AboutWindow>();
    /// <summary>
    /// Needs at least one dot and a final label of two or more letters, so "localhost", IP
    /// addresses, ports and schemes are all rejected.
    /// </summary>
    private static readonly Regex HostnameRegex =
        new Regex(@"^[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$", RegexOptions.Compiled);
    private readonly string podUrl;
    private readonly IAppHost? appHost;
    private readonly IRegistryConfigurationService? registryConfigService;
    private readonly IPackageService? packageService;
    private readonly IPackagedSettingsService? packagedSettingsService;
    private readonly IAppSettingsService? appSettingsService;
    /// <summary>
    /// Change detection compares against this value without regard to case, so "Pod.Example.com"
    /// counts as unchanged from "pod.example.com".
    /// </summary>
    private readonly string originalHostname;
    private string updatedHostname;
    private bool isPodEditing = false;
    private DateTime lastClickTime = DateTime.MinValue;
    private int clickCount = 0;
    private CancellationTokenSource? versionCts;

    /// <summary>
    /// Initializes a new instance of the <see cref="AboutWindow"/> class.
    /// </summary>
    /// <param name="podUrl">The raw POD URL.</param>
    /// <param name="appHost">Optional AppHost used to restart the application after pod URL change.</param>
    /// <param name="appSettingsService">Optional settings service.</param>
    /// <param name="registryConfigService">Optional registry service.</param>
    /// <param name="packageService">Optional package service.</param>
    /// <param name="packagedSettingsService">Optional packaged settings service.</param>
    public AboutWindow(
        string podUrl,
        IAppHost? appHost = null,
        IAppSettingsService? appSettingsService = null,
        IRegistryConfigurationService? registryConfigService = null,
        IPackageService? packageService = null,
        IPackagedSettingsService? packagedSettingsService = null)
    {
        InitializeComponent();
        this.podUrl = podUrl;
        this.appHost = appHost;
        this.appSettingsService = appSettingsService;
        this.registryConfigService = registryConfigService;
        this.packageService = packageService;
        this.packagedSettingsService = packagedSettingsService;

        // Extract bare hostname from URL using native Uri parsing
        var hostname = string.Empty;
        try
        {
            // Uri.Host drops the scheme, port and path; a relative or scheme-less string throws
            // and falls to the catch.
            hostname = new Uri(podUrl).Host;
        }
        catch (UriFormatException)
        {
            // Fallback: use the raw string if URL doesn't parse
            hostname = podUrl;
        }

        // When parsing failed this holds the raw string, which may still fail the hostname
        // pattern.
        originalHostname = hostname;
        updatedHostname = hostname;
        PodHostnameText.Text = hostname;
        SdaVersionText.Text = AppConstants.AppVersion;
        CopyrightText.Text = string.Format(CultureInfo.CurrentUICulture, Strings.AboutWindow_Copyright_Format, DateTime.Now.Year);

        Loaded += this.OnLoaded;
    }

    /// <summary>
    /// async void is needed for an event handler; the catch below keeps a failed fetch from
    /// reaching the dispatcher.
    /// </summary>
    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Set initial focus so TextBlock controls are accessible immediately to NVDA
        CloseButton.Focus();

        // Fetch remote version info in the background
        this.versionCts = new CancellationTokenSource();
        try
        {
            // The token is cancelled in OnClosed, so closing mid-fetch ends here with an exception
            // that the catch below logs as an error.
            var versionInfo = await VersionService.FetchVersionInfoAsync(this.podUrl, this.versionCts.Token);

            if (!string.IsNullOrEmpty(versionInfo.SbeVersion))
            {
                // Shows "version (build)" only when both parts exist, otherwise just the version.
                var sbeText = !string.IsNullOrEmpty(versionInfo.SbeBuildNumber)
                    ? $"{versionInfo.SbeVersion} ({versionInfo.SbeBuildNumber})"
                    : versionInfo.SbeVersion;
                this.SbeVersionText.Text = sbeText;
            }
            else
            {
                this.SbeVersionText.Text = Strings.Common_NotAvailable;
            }

            this.SfeVersionText.Text = !string.IsNullOrEmpty(versionInfo.SfeVersion)
                ? versionInfo.SfeVersion
                : Strings.Common_NotAvailable;
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed to fetch version information for About window.");
            this.SbeVersionText.Text = Strings.Common_NotAvailable;
            this.SfeVersionText.Text = Strings.Common_NotAvailable;
        }
    }

    /// <summary>
    /// Gets the updated pod URL returned to the caller.
    /// Returns bare hostname without scheme.
    /// </summary>
    public string? UpdatedPodHostname { get; private set; }

    /// <summary>
    /// Handles left mouse button down on the title bar to enable window dragging.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">Mouse button event arguments.</param>
    private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            this.DragMove();
        }
    }

    /// <summary>
    /// Handles mouse down on the hostname text to detect triple-click and enter edit mode.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">Mouse button event arguments.</param>
    private void PodHostnameText_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Check if URL editing is disabled
        if (appSettingsService?.IsPodUrlEditable == false)
        {
            return;
        }

        var now = DateTime.UtcNow;
        // Clicks 500 ms apart or more restart the count at 1; a triple-click needs all three
        // inside successive 500 ms gaps.
        if ((now - lastClickTime).TotalMilliseconds < 500) // 500ms window for triple-click
        {
            clickCount++;
        }
        else
        {
            clickCount = 1;
        }

        lastClickTime = now;

        if (clickCount >= 3)
        {
            // Resetting means a fourth fast click begins a new sequence instead of entering edit
            // mode again.
            clickCount = 0; // Reset for next sequence
            EnterEditMode();
        }
    }

    /// <summary>
    /// Enters edit mode for the hostname textbox.
    /// </summary>
    private void EnterEditMode()
    {
        this.isPodEditing = true;
        // Hidden rather than Collapsed keeps the text's layout slot so the shared grid cell does
        // not change size while editing.
        this.PodHostnameText.Visibility = Visibility.Hidden;
        this.PodEditTextBox.Text = this.updatedHostname;
        this.PodEditTextBox.Visibility = Visibility.Visible;
        this.CancelButton.Visibility = Visibility.Visible;
        this.PodEditTextBox.Focus();
        this.PodEditTextBox.SelectAll();
    }

    /// <summary>
    /// Exits edit mode and optionally commits the text box value to updatedHostname.
    /// </summary>
    /// <param name="commit">Whether to commit the text box value.</param>
    private void ExitEditMode(bool commit)
    {
        if (commit)
        {
            // Input is trimmed, so spaces around a pasted hostname do not fail the pattern.
            var newValue = this.PodEditTextBox.Text.Trim();
            if (!HostnameRegex.IsMatch(newValue))
            {
                this.PodErrorText.Visibility = Visibility.Visible;
                // An invalid value leaves edit mode open and the state flags untouched so the user
                // can correct it.
                return;
            }

            this.updatedHostname = newValue;
            this.PodHostnameText.Text = this.updatedHostname;
            this.PodErrorText.Visibility = Visibility.Collapsed;
        }
        else
        {
            this.PodErrorText.Visibility = Visibility.Collapsed;
        }

        this.isPodEditing = false;
        this.PodEditTextBox.Visibility = Visibility.Hidden;
        this.PodHostnameText.Visibility = Visibility.Visible;
        this.CancelButton.Visibility = Visibility.Collapsed;
        this.CloseButton.IsEnabled = true;
        this.UpdateButtonState();
    }

    /// <summary>
    /// Handles key down in the edit textbox (Enter to commit, Escape handled globally).
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">Key event arguments.</param>
    private void PodEditTextBox_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            this.ExitEditMode(commit: true);
            e.Handled = true;
        }
    }

    /// <summary>
    /// Handles text changes in the hostname edit textbox.
    /// Updates button label and error state live while the user is typing.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">Text changed event arguments.</param>
    private void PodEditTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
        // Setting Text in EnterEditMode and on Escape raises TextChanged; this guard skips those
        // outside editing.
        if (!this.isPodEditing) return;

        var currentValue = this.PodEditTextBox.Text.Trim();
        var isValid = HostnameRegex.IsMatch(currentValue);
        // Compares with the original, not the last committed value, so the button label reflects
        // whether a restart would happen.
        var isDifferent = !string.Equals(this.originalHostname, currentValue, StringComparison.OrdinalIgnoreCase);

        // While typing, only update the button state without showing error;
        // the error will be surfaced when the user tries to commit the change.
        if (isValid && isDifferent)
        {
            this.CloseButton.Content = Strings.AboutWindow_SaveAndRestart_Button;
            this.PodErrorText.Visibility = Visibility.Collapsed;
        }
        else
        {
            this.CloseButton.Content = Strings.Common_Close;
        }
    }

    /// <summary>
    /// Handles focus loss on the edit textbox to commit any pending edit.
    /// Only commits if the value is valid; otherwise leaves edit mode open
    /// so the user can correct the entry.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">Event arguments.</param>
    private void PodEditTextBox_LostFocus(object sender, RoutedEventArgs e)
    {
        // Clicks on Cancel or Close move focus before their Click runs; skipping them lets those
        // handlers decide the outcome rather than a commit here.
        if (this.isPodEditing && !this.CancelButton.IsMouseOver && !this.CloseButton.IsMouseOver)
        {
            this.CommitOrDiscardEdit();
        }
    }

    /// <summary>
    /// Updates the visibility of the Cancel button based on whether changes exist.
    /// </summary>
    private void UpdateButtonState()
    {
        if (!string.Equals(this.originalHostname, this.updatedHostname, StringComparison.OrdinalIgnoreCase))
        {
            this.CloseButton.Content = Strings.AboutWindow_SaveAndRestart_Button;
            this.CancelButton.Visibility = Visibility.Visible;
        }
        else
        {
            this.CloseButton.Content = Strings.Common_Close;
            this.CancelButton.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Handles cancel button click by reverting text field to original value.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event data.</param>
    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        // Reverts to the value the window opened with, discarding any earlier committed edit as
        // well.
        this.updatedHostname = this.originalHostname;
        this.PodHostnameText.Text = this.originalHostname;
        this.PodErrorText.Visibility = Visibility.Collapsed;
        this.CloseButton.IsEnabled = true;

        if (this.isPodEditing)
        {
            this.isPodEditing = false;
            this.PodEditTextBox.Visibility = Visibility.Hidden;
            this.PodHostnameText.Visibility = Visibility.Visible;
        }

        this.UpdateButtonState();
    }

    /// <summary>
    /// Handles close button click to save changes and close window.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event data.</param>
    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        // Commit any in-progress inline edit before evaluating changes
        // If the value is invalid or unchanged, revert silently instead of
        // blocking the close.
        if (this.isPodEditing)
        {
            var newValue = this.PodEditTextBox.Text.Trim();
            // An invalid or unchanged value is replaced by the original so an unfinished edit
            // never blocks closing.
            if (HostnameRegex.IsMatch(newValue) && !string.Equals(this.originalHostname, newValue, StringComparison.OrdinalIgnoreCase))
            {
                this.updatedHostname = newValue;
            }
            else
            {
                this.updatedHostname = this.originalHostname;
            }

            this.isPodEditing = false;
            this.PodEditTextBox.Visibility = Visibility.Hidden;
            this.PodHostnameText.Visibility = Visibility.Visible;
            this.PodErrorText.Visibility = Visibility.Collapsed;
        }

        // The pattern is checked again because updatedHostname may hold an unparsed raw string
        // from construction.
        if (!string.Equals(this.originalHostname, this.updatedHostname, StringComparison.OrdinalIgnoreCase)
            && HostnameRegex.IsMatch(this.updatedHostname))
        {
            // Only the bare host is kept, so any original scheme, port or path is replaced by
            // https with no port.
            var newPodUrl = "https://" + this.updatedHostname;
            Logger.Information("User updated pod URL to {NewPodUrl} from About window.", newPodUrl);
            this.SavePodUrl(newPodUrl);
            this.UpdatedPodHostname = this.updatedHostname;
            // Close runs before Restart so the window's OnClosed cleanup happens first.
            this.Close();
            this.appHost?.Restart();
        }
        else
        {
            this.Close();
        }
    }

    private void SavePodUrl(string newPodUrl)
    {
        this.appSettingsService?.SetPodUrl(newPodUrl);
        // The daily flag is cleared in every store along with the URL.
        if (this.appSettingsService != null) this.appSettingsService.UseClient2Daily = false;
        // A packaged install writes the packaged settings store; otherwise the per-user registry
        // key, each alongside the settings service.
        if (this.packageService is { IsPackaged: true })
        {
            this.packagedSettingsService?.SetString("PodUrl", newPodUrl);
            this.packagedSettingsService?.SetBool("UseClient2Daily", false);
        }
        else
        {
            // Double-write to HKCU registry
            this.registryConfigService?.SetValue(@"HKEY_CURRENT_USER\SOFTWARE\Valnonia\Valnonia Messaging", "PodUrl", newPodUrl, RegistryValueKind.String);
            // Stored as a DWORD 0 to match the false written to the other stores.
            this.registryConfigService?.SetValue(@"HKEY_CURRENT_USER\SOFTWARE\Valnonia\Valnonia Messaging", "UseClient2Daily", 0, RegistryValueKind.DWord);
        }
    }

    /// <inheritdoc/>
    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        // The base handler runs first so the normal preview routing happens regardless of the edit
        // handling below.
        base.OnPreviewMouseLeftButtonDown(e);

        // Only act if we are in edit mode, the mouse is not over the edit textbox,
        // and not over the Cancel or Close buttons (including their styled borders/content,
        // which don't render hit-testable content in WPF).
        if (this.isPodEditing
            && !this.PodEditTextBox.IsMouseOver
            && !this.CancelButton.IsMouseOver
            && !this.CloseButton.IsMouseOver)
        {
            // Attempt to commit the edit; if the value is invalid, keep
            // the edit mode active so the user can correct it.
            this.CommitOrDiscardEdit();
            // Still editing means the value was invalid; marking the click handled keeps it from
            // acting on another control while focus returns to the box.
            if (this.isPodEditing)
            {
                e.Handled = true;
                this.PodEditTextBox.Focus();
            }
        }
        else if (!this.CloseButton.IsMouseOver && !this.CancelButton.IsMouseOver && !this.PodEditTextBox.IsMouseOver)
        {
            // Clicking in empty areas of the window should focus the window itself
            // We do NOT set e.Handled = true so that the click still reaches standard controls (like URL links and version links)
            this.RootBorder.Focus();
        }
    }

    /// <summary>
    /// Attempts to commit the current edit value if valid; otherwise shows an error.
    /// </summary>
    private void CommitOrDiscardEdit()
    {
        var newValue = this.PodEditTextBox.Text.Trim();
        if (HostnameRegex.IsMatch(newValue))
        {
            this.ExitEditMode(commit: true);
        }
        else
        {
            this.PodErrorText.Visibility = Visibility.Visible;
        }
    }

    /// <inheritdoc/>
    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        // Handled in the preview phase so Escape works from any focused control, including the
        // edit box.
        if (e.Key == Key.Escape)
        {
            if (this.isPodEditing)
            {
                // Revert to the last committed value and exit edit mode
                this.PodEditTextBox.Text = this.updatedHostname;
                this.ExitEditMode(commit: false);
            }
            else
            {
                // Close without saving
                this.Close();
            }
            e.Handled = true;
            return;
        }
        // Only non-Escape keys reach the base handler.
        base.OnPreviewKeyDown(e);
    }

    /// <summary>
    /// Called before the window is closed.
    /// Cancels any in-progress version fetch and performs cleanup.
    /// </summary>
    /// <param name="e">The event data.</param>
    protected override void OnClosed(EventArgs e)
    {
        // Cancel before Dispose so the pending fetch sees the token cancelled.
        this.versionCts?.Cancel();
        this.versionCts?.Dispose();
        base.OnClosed(e);
    }
}
