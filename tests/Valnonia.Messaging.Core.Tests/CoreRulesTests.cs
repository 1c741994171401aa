using Valnonia.Messaging.Core.Application.DTOs.Common;
using Valnonia.Messaging.Core.Application.DTOs.Settings;
using Valnonia.Messaging.Core.Helpers;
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

    private static (double, double, double, double) Tuple(Rect r) => (r.X, r.Y, r.Width, r.Height);

    [Theory]
    [InlineData(100, 100, 800, 600, true)]
    [InlineData(2500, 900, 800, 600, true)]
    [InlineData(-800, 0, 800, 600, false)]
    [InlineData(5000, 5000, 100, 100, false)]
    public void SavedBoundsAreValidOnlyWhenTheyOverlapAWorkArea(double x, double y, double w, double h, bool valid)
    {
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
        var result = DisplayBoundsHelper.ConstrainBoundsToCurrentDisplay(new Rect(100, 100, 800, 600), new Rect(x, y, w, h), Displays);

        Assert.Equal((ex, ey, ew, eh), Tuple(result));
    }

    [Fact]
    public void WithoutDisplaysBoundsAreInvalidAndPassThrough()
    {
        var bounds = new Rect(10, 20, 300, 400);

        Assert.False(DisplayBoundsHelper.IsValidBounds(bounds, Array.Empty<DisplayModel>()));
        Assert.Equal(Tuple(bounds), Tuple(DisplayBoundsHelper.ConstrainBoundsToCurrentDisplay(bounds, bounds, Array.Empty<DisplayModel>())));
    }

    [Theory]
    [InlineData("https://CORPORATE.pod.example:8443/apps/client2", true)]
    [InlineData("https://corporate.pod.example.evil.example", false)]
    [InlineData("corporate.pod.example", false)]
    [InlineData(null, false)]
    public void CorporatePodIsRecognisedByHostOnly(string? url, bool corporate)
    {
        Assert.Equal(corporate, PodUrlHelper.IsCorporatePod(url));
    }

    [Fact]
    public void PhoneSchemesParseToKnownProtocolsOnce()
    {
        var protocols = PhoneNumberProtocolExtensions.ParseSchemes(new[] { " SMS ", "fax", null, "tel", "sms", "" });

        Assert.Equal(new[] { PhoneNumberProtocol.Sms, PhoneNumberProtocol.Tel }, protocols);
        Assert.Equal(new[] { "sms", "tel" }, protocols.Select(p => p.GetScheme()));
    }
}
