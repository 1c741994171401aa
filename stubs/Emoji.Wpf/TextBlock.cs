// Stands in for the Emoji.Wpf package (not served by the registry): a plain WPF TextBlock under
// the package's name, so the XAML that uses it compiles and shows its text; emoji are drawn by
// the system font instead of the package's colour glyphs.
namespace Emoji.Wpf
{
    public class TextBlock : System.Windows.Controls.TextBlock
    {
    }
}
