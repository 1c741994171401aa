/*
 * Tests pure helpers on a fixed two-display layout: validity and clamping of window bounds in
 * DisplayBoundsHelper, the corporate-pod check in PodUrlHelper, and navigation and toggles in
 * MenuActionService. The menu is built from recording fakes, whose Calls lists hold member names
 * with arguments, and from AppSettingsService over a MemoryConfig. Each menu test asserts which
 * calls reached the window, web view and window factory, and which values were saved.
 */
using Valnonia.Messaging.Core.Application.DTOs.Common;
using Valnonia.Messaging.Core.Application.DTOs.Settings;
using Valnonia.Messaging.Core.Helpers;
using Valnonia.Messaging.Core.Interfaces;
using Valnonia.Messaging.Core.Services;
using Valnonia.Messaging.Enums;

namespace Valnonia.Messaging.Core.Tests;

public class CoreRulesTests
{
    /// <summary>
    /// A 1920x1080 primary display (taskbar 40 px) and a 1280x1024 display to its right.
    /// </summary>
    private static readonly DisplayModel[] Displays =
    {
        new() { Id = "A", Index = 1, Bounds = new Rect(0, 0, 1920, 1080), WorkArea = new Rect(0, 0, 1920, 1040) },
        new() { Id = "B", Index = 2, Bounds = new Rect(1920, 0, 1280, 1024), WorkArea = new Rect(1920, 0, 1280, 984) },
    };

    /// <summary>
    /// Turns a Rect into a tuple so that Assert.Equal compares all four values at once.
    /// </summary>
    private static (double, double, double, double) Tuple(Rect r) => (r.X, r.Y, r.Width, r.Height);

    [Theory]
    [InlineData(100, 100, 800, 600, true)]
    [InlineData(2500, 900, 800, 600, true)]
    [InlineData(-800, 0, 800, 600, false)]
    [InlineData(5000, 5000, 100, 100, false)]
    public void SavedBoundsAreValidOnlyWhenTheyOverlapAWorkArea(double x, double y, double w, double h, bool valid)
    {
        // The second case lies on display B's work area (x from 1920 to 3200, y from 0 to 984).
        // The third ends exactly at x 0, so touching an edge is not overlap. The fourth lies
        // beyond both displays.
        Assert.Equal(valid, DisplayBoundsHelper.IsValidBounds(new Rect(x, y, w, h), Displays));
    }

    /// <summary>
    /// The window starts at (100,100,800,600) on display A.
    /// </summary>
    [Theory]
    [InlineData(1500, 900, 800, 600, 1120, 440, 800, 600)]
    [InlineData(100, 100, 2000, 600, 0, 100, 1920, 600)]
    [InlineData(2000, 100, 800, 600, 560, 220, 800, 600)]
    public void NewBoundsStayOnTheCurrentDisplay(double x, double y, double w, double h, double ex, double ey, double ew, double eh)
    {
        // Display A's work area is 1920 by 1040. Case one is clamped inside it: x = 1920 - 800 =
        // 1120, y = 1040 - 600 = 440. In case two, width 2000 shrinks to 1920 and x becomes 0.
        // Case three asks to move onto B, but the window is centred on A instead: (1920 - 800) / 2
        // = 560 and (1040 - 600) / 2 = 220.
        var result = DisplayBoundsHelper.ConstrainBoundsToCurrentDisplay(new Rect(100, 100, 800, 600), new Rect(x, y, w, h), Displays);

        Assert.Equal((ex, ey, ew, eh), Tuple(result));
    }

    /// <summary>
    /// Both displays report Index 0 (as after a reorder), so only their Ids tell a move to B.
    /// </summary>
    [Fact]
    public void DisplaysAreToldApartByIdNotIndex()
    {
        // Every display gets Index 0 with unchanged bounds. The result still matches the
        // Index-based case above, so A and B are told apart by Id.
        var displays = Displays.Select(d => new DisplayModel { Id = d.Id, Index = 0, Bounds = d.Bounds, WorkArea = d.WorkArea }).ToArray();

        var result = DisplayBoundsHelper.ConstrainBoundsToCurrentDisplay(new Rect(100, 100, 800, 600), new Rect(2000, 100, 800, 600), displays);

        Assert.Equal((560d, 220d, 800d, 600d), Tuple(result));
    }

    [Fact]
    public void BoundsOnNoDisplayBelongToTheNearestDisplay()
    {
        // The current bounds, x 3300 to 4100, lie past B's right edge at 3200, on no display. B is
        // nearest, so the new bounds are clamped to it: x = 1920 + 1280 - 800 = 2400, and y 100
        // stays.
        var result = DisplayBoundsHelper.ConstrainBoundsToCurrentDisplay(new Rect(3300, 100, 800, 600), new Rect(3400, 100, 800, 600), Displays);

        Assert.Equal((2400d, 100d, 800d, 600d), Tuple(result));
    }

    [Fact]
    public void WithoutDisplaysBoundsAreInvalidAndPassThrough()
    {
        var bounds = new Rect(10, 20, 300, 400);

        Assert.False(DisplayBoundsHelper.IsValidBounds(bounds, Array.Empty<DisplayModel>()));
        // With no displays, the new bounds come back unchanged.
        Assert.Equal(Tuple(bounds), Tuple(DisplayBoundsHelper.ConstrainBoundsToCurrentDisplay(bounds, bounds, Array.Empty<DisplayModel>())));
    }

    [Theory]
    [InlineData("https://CORPORATE.pod.example:8443/apps/client2", true)]
    [InlineData("https://corporate.pod.example.evil.example", false)]
    [InlineData("corporate.pod.example", false)]
    [InlineData(null, false)]
    public void CorporatePodIsRecognisedByHostOnly(string? url, bool corporate)
    {
        // Host case and port do not matter. A host that merely starts with the corporate name, a
        // string without a scheme, and null are all not corporate.
        Assert.Equal(corporate, PodUrlHelper.IsCorporatePod(url));
    }

    /// <summary>
    /// Fresh for each test, as xUnit creates a new class instance per test.
    /// </summary>
    private readonly MemoryConfig config = new();
    private readonly Fake<IMenuActionWindow> window = Fake<IMenuActionWindow>.Create();
    private readonly Fake<IMenuActionWebView> webView = Fake<IMenuActionWebView>.Create();
    private readonly Fake<IWindowFactory> windowFactory = Fake<IWindowFactory>.Create();

    private MenuActionService Menu(AppSettingsService settings) => new(window.Object, webView.Object, settings, new MessageBoxes(),
        Fake<IAutoLaunchService>.Create().Object, Fake<ITroubleshootingService>.Create().Object, Fake<IMiniViewService>.Create().Object, windowFactory.Object);

    /// <summary>
    /// Reload and start load the pod URL; the daily client needs both the setting and the
    /// corporate pod.
    /// </summary>
    [Fact]
    public void PodUrlOpensConfigurationUntilSetAndAddsTheDailyPathOnlyOnTheCorporatePod()
    {
        var settings = config.With(SettingSource.Hkcu, "UseClient2Daily", true).Settings();
        var menu = Menu(settings);

        // With no pod URL yet, the configuration window opens; the blank URL after it does the
        // same.
        menu.NavigateToPodUrl();
        settings.SetPodUrl(" ");
        menu.NavigateToPodUrl();
        settings.SetPodUrl("https://corporate.pod.example/");
        // On the corporate pod with daily on, the trailing slash gives way to the daily path; the
        // acme URL is loaded unchanged.
        menu.NavigateToPodUrl();
        settings.SetPodUrl("https://acme.pod.example");
        menu.NavigateToPodUrl();
        settings.SetPodUrl("https://corporate.pod.example");
        // The toggle turns daily off, so the corporate pod is reloaded without the daily path.
        menu.ToggleClient2Daily();

        Assert.Equal(["ShowConfigurationWindow", "ShowConfigurationWindow"], windowFactory.Calls);
        Assert.Equal(["Navigate:https://corporate.pod.example/apps/client2/daily", "Navigate:https://acme.pod.example", "Navigate:https://corporate.pod.example"], webView.Calls);
    }

    [Fact]
    public void WindowToggleAppliesAndPersistsItsSetting()
    {
        // Toggling from the default sets Topmost to true on the window and saves true under
        // AlwaysOnTop in HKCU.
        Menu(config.Settings()).ToggleAlwaysOnTop();

        Assert.Equal(["set_Topmost:True"], window.Calls);
        Assert.Equal(true, config.Values[(SettingSource.Hkcu, "AlwaysOnTop")]);
    }
}
