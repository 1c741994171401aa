/*
 * Picks the UI culture at construction from the settings service's Language and applies it to the
 * string resources and the thread UI culture. It falls back to en-US when Language is blank, the
 * service is absent, or the name is not a predefined culture. SetCulture validates a new name,
 * applies it and raises CultureChanged. It then writes the name back to the settings Language,
 * which persists it and raises the settings change event. GetString looks keys up in the current
 * culture.
 */
using System.Globalization;
using System.Threading;
using Serilog;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Core.Resources;
using StringsResource = Valnonia.Messaging.Core.Resources.Strings;

namespace Valnonia.Messaging.Core.Services;

public sealed class LocalizationManager : ILocalizationManager
{
    public const string DefaultCulture = "en-US";

    private static readonly ILogger Logger = Log.ForContext<LocalizationManager>();

    private readonly IAppSettingsService? appSettingsService;

    public LocalizationManager(IAppSettingsService? appSettingsService = null)
    {
        this.appSettingsService = appSettingsService;

        string? requested = DefaultCulture;
        if (appSettingsService != null && !string.IsNullOrWhiteSpace(appSettingsService.Language))
        {
            requested = appSettingsService.Language;
        }

        try
        {
            // With predefinedOnly set to true, an unknown name such as "xx-YY" throws
            // CultureNotFoundException instead of producing a custom culture. A blank Language
            // never reaches here, because requested stays DefaultCulture.
            this.CurrentCulture = CultureInfo.GetCultureInfo(requested!, predefinedOnly: true);
        }
        catch (CultureNotFoundException ex)
        {
            Logger.Warning(
                ex,
                "LocalizationManager initialisation: culture {Culture} could not be resolved; falling back to {Default}.",
                requested,
                DefaultCulture);
            this.CurrentCulture = CultureInfo.GetCultureInfo(DefaultCulture, predefinedOnly: true);
        }

        // raiseEvent is false because no handler can be attached before the constructor returns.
        ApplyCulture(this.CurrentCulture, raiseEvent: false);
        Logger.Information(
            "LocalizationManager initialised with culture {Culture}.",
            this.CurrentCulture.Name);
    }

    public CultureInfo CurrentCulture { get; private set; }

    public event EventHandler? CultureChanged;

    public void SetCulture(string cultureName)
    {
        if (string.IsNullOrWhiteSpace(cultureName))
        {
            Logger.Warning("SetCulture called with a null or empty culture name; ignoring.");
            return;
        }

        CultureInfo? next;
        try
        {
            next = CultureInfo.GetCultureInfo(cultureName, predefinedOnly: true);
        }
        catch (CultureNotFoundException ex)
        {
            Logger.Warning(
                ex,
                "SetCulture: culture {Culture} could not be resolved; keeping {Current}.",
                cultureName,
                this.CurrentCulture.Name);
            return;
        }

        // Skip the swap and event raise when nothing changes.
        if (string.Equals(next.Name, this.CurrentCulture.Name, StringComparison.OrdinalIgnoreCase))
        {
            Logger.Debug(
                "SetCulture: requested culture {Culture} is already active; no change.",
                next.Name);
            return;
        }

        Logger.Information("Switching culture {From} -> {To}.", this.CurrentCulture.Name, next.Name);
        // CurrentCulture is updated before ApplyCulture raises CultureChanged, so handlers that
        // read it see the new culture.
        this.CurrentCulture = next;
        ApplyCulture(next, raiseEvent: true);

        if (this.appSettingsService != null)
        {
            // Written last, after CultureChanged handlers have run. The Language setter persists
            // the name and raises OnAppSettingsChanged with "Language".
            this.appSettingsService.Language = next.Name;
        }
    }

    public string GetString(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return string.Empty;
        }

        // If no resource is found for the key in this culture or its fallbacks, the key itself is
        // returned, so missing translations show up instead of appearing blank.
        return (StringsResource.ResourceManager.GetString(key, this.CurrentCulture) ?? key);
    }

    private void ApplyCulture(CultureInfo culture, bool raiseEvent)
    {
        // Strings.* lookups from this point on use the new culture.
        StringsResource.Culture = culture;

        // Set the UI culture both as the default for new threads and on the current thread.
        CultureInfo.DefaultThreadCurrentUICulture = culture;
        // Only the calling thread is switched here; other threads already running keep their UI
        // culture. CurrentCulture, which controls formatting, is not changed.
        Thread.CurrentThread.CurrentUICulture = culture;

        if (raiseEvent)
        {
            this.CultureChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
