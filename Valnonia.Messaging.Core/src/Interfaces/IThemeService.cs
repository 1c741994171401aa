using System;

namespace Valnonia.Messaging.Core.Interfaces
{
    public interface IThemeService
    {
        /// <summary>
        /// Returns TRUE if the theme is light
        /// </summary>
        bool IsLightTheme();

        /// <summary>
        /// Raised when the theme changes; call IsLightTheme again to read the new value.
        /// </summary>
        event EventHandler ThemeChanged;
    }
}
