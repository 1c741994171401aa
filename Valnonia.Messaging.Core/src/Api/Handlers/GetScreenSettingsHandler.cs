/*
 * Answers a "screen-settings-get" request by gathering the screen list, the notification position
 * and display settings, and the current theme. It posts them back to the web view as one
 * "screen-settings-data" message.
 */
using System.Text.Json;
using Valnonia.Messaging.Core.Interfaces;

namespace Valnonia.Messaging.Core.Api.Handlers;

public class GetScreenSettingsHandler : IApiHandler
{
    private readonly IAppSettingsService appSettingsService;
    private readonly IScreenService screenService;
    private readonly IThemeService themeService;

    public string MessageType => "screen-settings-get";

    public GetScreenSettingsHandler(
        IAppSettingsService appSettingsService,
        IScreenService screenService,
        IThemeService themeService)
    {
        this.appSettingsService = appSettingsService;
        this.screenService = screenService;
        this.themeService = themeService;
    }

    public Task HandleAsync(JsonElement payload, IWebMessageService webMessageService)
    {
        // ToList enumerates the screen source once, so the serializer works on a fixed list.
        var screens = this.screenService.GetScreens().ToList();
        var notificationPosition = this.appSettingsService.NotificationPosition;
        var notificationDisplay = this.appSettingsService.NotificationDisplay;
        // The theme is reduced to the two strings the message carries: "light" when the theme
        // service reports a light theme, otherwise "dark".
        var theme = this.themeService.IsLightTheme() ? "light" : "dark";

        var message = new
        {
            type = "screen-settings-data",
            screens,
            notificationPosition = notificationPosition.ToLowerInvariant(),
            notificationDisplay,
            theme,
        };

        // The anonymous type's own names are already camel case; these policies also apply camel
        // case to property names and dictionary keys inside the screen objects.
        var options = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            DictionaryKeyPolicy = JsonNamingPolicy.CamelCase,
        };

        // The serialized text is reparsed because PostMessage takes a JsonElement rather than an
        // object; PostMessage serializes it at once, so the document is disposed on return.
        using var jsonDoc = JsonDocument.Parse(JsonSerializer.Serialize(message, options));
        webMessageService.PostMessage(jsonDoc.RootElement);
        return Task.CompletedTask;
    }
}
