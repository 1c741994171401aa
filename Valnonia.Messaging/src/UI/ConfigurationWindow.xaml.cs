using System.Windows;
using System.Windows.Controls;

namespace Valnonia.Messaging.UI;

/// <summary>
/// Asks for the pod URL on first run. ShowDialog returns true after Continue with a valid URL;
/// Quit (a cancel button) or closing the window returns false.
/// </summary>
public partial class ConfigurationWindow : Window
{
    public ConfigurationWindow(string defaultPodUrl)
    {
        InitializeComponent();
        PodUrlTextBox.Text = defaultPodUrl;
        Loaded += (s, e) =>
        {
            PodUrlTextBox.Focus();
            PodUrlTextBox.SelectAll();
        };
    }

    /// <summary>
    /// The trimmed URL the user confirmed.
    /// </summary>
    public string PodUrl { get; private set; } = string.Empty;

    private static bool IsValidPodUrl(string url)
    {
        // The "<tenant>" placeholder never parses as a host, so it is rejected here too.
        return Uri.TryCreate(url, UriKind.Absolute, out var uri)
            && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp);
    }

    private void PodUrlTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        ErrorText.Visibility = Visibility.Collapsed;
    }

    private void ContinueButton_Click(object sender, RoutedEventArgs e)
    {
        var url = PodUrlTextBox.Text.Trim();
        if (!IsValidPodUrl(url))
        {
            ErrorText.Visibility = Visibility.Visible;
            PodUrlTextBox.Focus();
            return;
        }

        PodUrl = url;
        DialogResult = true;
    }
}
