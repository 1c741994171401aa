using System;
using Microsoft.Win32;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Services;

/// <summary>
/// Reports whether Windows apps use the light or the dark theme, and raises ThemeChanged when the
/// user switches.
/// </summary>
public class ThemeService : IThemeService
{
    private static readonly ILogger Logger = Log.ForContext<ThemeService>();

    private const string PersonalizeKey = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";

    private readonly IRegistryConfigurationService registryConfigurationService;
    private bool isLightTheme;

    public ThemeService(IRegistryConfigurationService registryConfigurationService)
    {
        this.registryConfigurationService = registryConfigurationService;
        this.isLightTheme = this.ReadIsLightTheme();
        // Theme switches arrive as a General preference change, along with many unrelated ones.
        SystemEvents.UserPreferenceChanged += this.OnUserPreferenceChanged;
    }

    public event EventHandler? ThemeChanged;

    public bool IsLightTheme() => this.isLightTheme;

    private void OnUserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
    {
        if (e.Category != UserPreferenceCategory.General) return;

        var current = this.ReadIsLightTheme();
        if (current == this.isLightTheme) return;

        this.isLightTheme = current;
        Logger.Information("Windows theme changed to {Theme}.", current ? "light" : "dark");
        this.ThemeChanged?.Invoke(this, EventArgs.Empty);
    }

    private bool ReadIsLightTheme()
    {
        try
        {
            // A missing value means light, the Windows default.
            return this.registryConfigurationService.GetValue(PersonalizeKey, "AppsUseLightTheme", 1) is not int value || value != 0;
        }
        catch (Exception ex)
        {
            Logger.Warning(ex, "Failed to read the Windows theme; assuming light.");
            return true;
        }
    }
}
