using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace Valnonia.Messaging.Services;

/// <summary>
/// Provides reusable, efficient, and pre-frozen WPF animation clocks for attention-grabbing UI highlights
/// in the light and dark themes.
/// </summary>
public static class FlashingAnimationService
{
    // Ambient and Deep background base colors to blend against
    public const string LightThemeAmbientBackground = "#F1F1F3";
    public const string DarkThemeAmbientBackground = "#27292C";
    public const string DarkThemeRoomBackground = "#25272B";
    public const string LegacyLightThemeBackground = "#EAEBEC";

    // High-contrast control highlight background colors
    public const string LightNormalBgHighlight = "#AAD4F8"; // Ink blue on light blue
    public const string DarkNormalBgHighlight = "#27588E";   // Ink blue on dark blue

    public const string LightExternalBgHighlight = "#F6E5A6"; // Gold tint
    public const string DarkExternalBgHighlight = "#70511F";

    public const string LightFederatedBgHighlight = "#D6EBD5"; // Sage tint
    public const string DarkFederatedBgHighlight = "#32602F";

    public const string LightMentionBgHighlight = "#FCC1B9"; // Ember tint
    public const string DarkMentionBgHighlight = "#99342C";

    // Control border highlight colors
    private const string DarkBorderResting = "#717681";    // Resting dark theme grayish blue
    private const string ActiveBlueBorderHighlight = "#2996FD"; // Bold ink blue border

    private const string DarkExternalBorderHighlight = "#F7CA3B"; // Intense Gold
    private const string LightFederatedBorderHighlight = "#65C862"; // Sage border
    private const string DarkFederatedBorderHighlight = "#2EAA35";

    private const string LightMentionBorderHighlight = "#FFC1B9"; // Ember red border
    private const string DarkMentionBorderHighlight = "#FF5D50";

    // Pre-frozen animation clocks to avoid runtime allocation and construction overhead
    private static readonly System.Windows.Media.Color LightThemeBackgroundColor;
    private static readonly System.Windows.Media.Color DarkThemeBackgroundColor;

    // Room and Space background animation clocks
    private static readonly AnimationClock LightThemeNormalBackgroundFlashClock;
    private static readonly AnimationClock LightThemeExternalBackgroundFlashClock;
    private static readonly AnimationClock LightThemeFederatedBackgroundFlashClock;
    private static readonly AnimationClock LightThemeMentionBackgroundFlashClock;

    private static readonly AnimationClock DarkThemeNormalBackgroundFlashClock;
    private static readonly AnimationClock DarkThemeExternalBackgroundFlashClock;
    private static readonly AnimationClock DarkThemeFederatedBackgroundFlashClock;
    private static readonly AnimationClock DarkThemeMentionBackgroundFlashClock;

    // Control Border animation clocks
    private static readonly AnimationClock LightThemeNormalBorderFlashClock;
    private static readonly AnimationClock LightThemeExternalBorderFlashClock;
    private static readonly AnimationClock LightThemeFederatedBorderFlashClock;
    private static readonly AnimationClock LightThemeMentionBorderFlashClock;
    private static readonly AnimationClock LightThemeExternalMentionBorderFlashClock;

    private static readonly AnimationClock DarkThemeNormalBorderFlashClock;
    private static readonly AnimationClock DarkThemeExternalBorderFlashClock;
    private static readonly AnimationClock DarkThemeFederatedBorderFlashClock;
    private static readonly AnimationClock DarkThemeMentionBorderFlashClock;

    // Incoming call background and border animation clocks
    private static readonly AnimationClock CallBackgroundFlashClock;
    private static readonly AnimationClock CallBorderFlashClock;
    private static readonly AnimationClock CallDarkBackgroundFlashClock;
    private static readonly AnimationClock CallDarkBorderFlashClock;

    /// <summary>
    /// Every base clock is built once here; all elements that share a clock flash in step.
    /// </summary>
    static FlashingAnimationService()
    {
        LightThemeBackgroundColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(LightThemeAmbientBackground);
        DarkThemeBackgroundColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(DarkThemeAmbientBackground);

        // A colour string that cannot be parsed throws here, in the static constructor, and the
        // type can then not be used at all.
        var lightNormalBgColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(LightNormalBgHighlight);
        var darkNormalBgColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(DarkNormalBgHighlight);

        var lightExNormalBgColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(LightExternalBgHighlight);
        var lightFedNormalBgColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(LightFederatedBgHighlight);
        var lightMenNormalBgColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(LightMentionBgHighlight);

        var darkExNormalBgColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(DarkExternalBgHighlight);
        var darkFedNormalBgColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(DarkFederatedBgHighlight);
        var darkMenNormalBgColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(DarkMentionBgHighlight);

        var lightNormalBorderColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(ActiveBlueBorderHighlight);
        var darkBorderRestingColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(DarkBorderResting);

        // Light external border flashes to the dark-theme gold, and the extra external-mention
        // border uses the dark mention red.
        var lightExNormalBorderColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(DarkExternalBorderHighlight);
        var lightFedNormalBorderColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(LightFederatedBorderHighlight);
        var lightMenNormalBorderColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(LightMentionBorderHighlight);
        var lightMenHighNormalBorderColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(DarkMentionBorderHighlight);

        var darkExBorderHighColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(DarkExternalBorderHighlight);
        var darkFedBorderHighColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(DarkFederatedBorderHighlight);
        var darkMenBorderHighColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(DarkMentionBorderHighlight);

        // One cycle: 0.8 s to the highlight and 0.8 s back, so a full flash takes 1.6 s, looping
        // forever.
        Func<System.Windows.Media.Color, System.Windows.Media.Color, ColorAnimation> createAnimation = (from, to) =>
        {
            var anim = new ColorAnimation
            {
                From = from,
                To = to,
                Duration = new Duration(TimeSpan.FromSeconds(0.8)),
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever
            };
            // Frozen so the animation cannot change and can be shared by every clock made from it.
            anim.Freeze();
            return anim;
        };

        LightThemeNormalBackgroundFlashClock = createAnimation(LightThemeBackgroundColor, lightNormalBgColor).CreateClock();
        LightThemeExternalBackgroundFlashClock = createAnimation(LightThemeBackgroundColor, lightExNormalBgColor).CreateClock();
        LightThemeFederatedBackgroundFlashClock = createAnimation(LightThemeBackgroundColor, lightFedNormalBgColor).CreateClock();
        LightThemeMentionBackgroundFlashClock = createAnimation(LightThemeBackgroundColor, lightMenNormalBgColor).CreateClock();

        DarkThemeNormalBackgroundFlashClock = createAnimation(DarkThemeBackgroundColor, darkNormalBgColor).CreateClock();
        DarkThemeExternalBackgroundFlashClock = createAnimation(DarkThemeBackgroundColor, darkExNormalBgColor).CreateClock();
        DarkThemeFederatedBackgroundFlashClock = createAnimation(DarkThemeBackgroundColor, darkFedNormalBgColor).CreateClock();
        DarkThemeMentionBackgroundFlashClock = createAnimation(DarkThemeBackgroundColor, darkMenNormalBgColor).CreateClock();

        LightThemeNormalBorderFlashClock = createAnimation(LightThemeBackgroundColor, lightNormalBorderColor).CreateClock();
        LightThemeExternalBorderFlashClock = createAnimation(LightThemeBackgroundColor, lightExNormalBorderColor).CreateClock();
        LightThemeFederatedBorderFlashClock = createAnimation(LightThemeBackgroundColor, lightFedNormalBorderColor).CreateClock();
        LightThemeMentionBorderFlashClock = createAnimation(LightThemeBackgroundColor, lightMenNormalBorderColor).CreateClock();
        LightThemeExternalMentionBorderFlashClock = createAnimation(LightThemeBackgroundColor, lightMenHighNormalBorderColor).CreateClock();

        // Dark borders start from the resting border grey, not the dark background, and normal
        // ones reuse the bright blue used in light mode.
        DarkThemeNormalBorderFlashClock = createAnimation(darkBorderRestingColor, lightNormalBorderColor).CreateClock();
        DarkThemeExternalBorderFlashClock = createAnimation(darkBorderRestingColor, darkExBorderHighColor).CreateClock();
        DarkThemeFederatedBorderFlashClock = createAnimation(darkBorderRestingColor, darkFedBorderHighColor).CreateClock();
        DarkThemeMentionBorderFlashClock = createAnimation(darkBorderRestingColor, darkMenBorderHighColor).CreateClock();

        // Call clocks use the same colours as the normal clocks but are separate, so they run on
        // their own timeline.
        CallBackgroundFlashClock = createAnimation(LightThemeBackgroundColor, lightNormalBgColor).CreateClock();
        CallBorderFlashClock = createAnimation(LightThemeBackgroundColor, lightNormalBorderColor).CreateClock();
        CallDarkBackgroundFlashClock = createAnimation(DarkThemeBackgroundColor, darkNormalBgColor).CreateClock();
        CallDarkBorderFlashClock = createAnimation(darkBorderRestingColor, lightNormalBorderColor).CreateClock();
    }

    /// <summary>
    /// Applies the appropriate flashing story board clock to a target element dependency property.
    /// </summary>
    /// <param name="theme">The theme name ("light" or "dark").</param>
    /// <param name="hasMention">True if the target contains unread mentions.</param>
    /// <param name="isExternal">True if the target contains unread external invites.</param>
    /// <param name="isFederatedEnabled">True if the target contains unread federated invites.</param>
    /// <param name="target">The target UI animation element.</param>
    /// <param name="targetType">The type of element ("background" or "border").</param>
    /// <param name="property">The dependency property to animate (e.g., Border.BackgroundProperty).</param>
    public static void ApplyAnimation(string theme, bool hasMention, bool isExternal, bool isFederatedEnabled, IAnimatable target, string targetType, DependencyProperty property)
    {
        // Targets given the same clock share one timeline and flash in step.
        var clock = GetClock(theme, hasMention, isExternal, isFederatedEnabled, targetType);
        target.ApplyAnimationClock(property, clock);
    }

    /// <summary>
    /// Applies a call-specific flashing animation to a target element.
    /// </summary>
    /// <param name="theme">The theme name ("light" or "dark").</param>
    /// <param name="target">The target UI animation element.</param>
    /// <param name="targetType">The type of element ("background" or "border").</param>
    /// <param name="property">The dependency property to animate.</param>
    public static void ApplyCallAnimation(string theme, IAnimatable target, string targetType, DependencyProperty property)
    {
        // Any theme other than "dark", null included, gets the light call clocks.
        bool isDark = string.Equals(theme, "dark", StringComparison.OrdinalIgnoreCase);
        bool isBackground = string.Equals(targetType, "background", StringComparison.OrdinalIgnoreCase);

        AnimationClock clock;
        if (isDark)
        {
            clock = isBackground ? CallDarkBackgroundFlashClock : CallDarkBorderFlashClock;
        }
        else
        {
            clock = isBackground ? CallBackgroundFlashClock : CallBorderFlashClock;
        }

        target.ApplyAnimationClock(property, clock);
    }

    /// <summary>
    /// Applies a dynamic custom flashing animation clock to a target element, highlighting from the default theme background color to custom highlight color.
    /// </summary>
    public static void ApplyAnimation(string theme, System.Windows.Media.Color targetColor, IAnimatable target, DependencyProperty property)
    {
        // Any theme other than "light" gets the dark base, unlike ApplyCallAnimation, where
        // unknown themes get light.
        var baseColor = string.Equals(theme, "light", StringComparison.OrdinalIgnoreCase) ? LightThemeBackgroundColor : DarkThemeBackgroundColor;
        var animation = new ColorAnimation
        {
            From = baseColor,
            To = targetColor,
            Duration = new Duration(TimeSpan.FromSeconds(0.8)),
            AutoReverse = true,
            RepeatBehavior = RepeatBehavior.Forever
        };
        // A new clock is made per call; seeking it to the shared normal clock's time keeps it in
        // step with the other flashing elements. In the reversing half the shared clock's time
        // counts back from the end of the forward half, so the new clock is sought past that half.
        var clock = (AnimationClock)animation.CreateClock(true);
        if (LightThemeNormalBackgroundFlashClock is { CurrentTime: { } currentTime, CurrentGlobalSpeed: var speed })
        {
            clock.Controller!.Seek(speed < 0 ? animation.Duration.TimeSpan * 2 - currentTime : currentTime, TimeSeekOrigin.BeginTime);
        }
        
        target.ApplyAnimationClock(property, clock);
    }

    /// <summary>
    /// Applies a federated border flashing animation clock to a target element, highlighting from the theme's sage border color to the given color.
    /// </summary>
    public static void ApplyFederatedBorderAnimation(string theme, System.Windows.Media.Color targetColor, IAnimatable target, DependencyProperty property)
    {
        // Starts from the theme's sage border colour instead of the background, so the flash goes
        // between two green tones.
        var baseColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(
            string.Equals(theme, "light", StringComparison.OrdinalIgnoreCase) ? LightFederatedBorderHighlight : DarkFederatedBorderHighlight);
        var animation = new ColorAnimation
        {
            From = baseColor,
            To = targetColor,
            Duration = new Duration(TimeSpan.FromSeconds(0.8)),
            AutoReverse = true,
            RepeatBehavior = RepeatBehavior.Forever
        };
        var clock = (AnimationClock)animation.CreateClock(true);
        // Same step alignment as the custom animation, reversing half included, using the light
        // normal background clock as reference.
        if (LightThemeNormalBackgroundFlashClock is { CurrentTime: { } currentTime, CurrentGlobalSpeed: var speed })
        {
            clock.Controller!.Seek(speed < 0 ? animation.Duration.TimeSpan * 2 - currentTime : currentTime, TimeSeekOrigin.BeginTime);
        }
        
        target.ApplyAnimationClock(property, clock);
    }

    /// <summary>
    /// Priority: mention, then federated, then external, then normal. Any theme other than "light"
    /// and any target type other than "background" fall to dark and border.
    /// </summary>
    private static AnimationClock GetClock(string theme, bool hasMention, bool isExternal, bool isFederatedEnabled, string targetType)
    {
        bool isLight = string.Equals(theme, "light", StringComparison.OrdinalIgnoreCase);
        bool isBackground = string.Equals(targetType, "background", StringComparison.OrdinalIgnoreCase);

        if (hasMention)
        {
            if (isBackground)
            {
                return isLight ? LightThemeMentionBackgroundFlashClock : DarkThemeMentionBackgroundFlashClock;
            }
            else
            {
                // Only light borders tell external mentions apart; dark mention borders look the
                // same either way.
                return isLight 
                    ? (isExternal ? LightThemeExternalMentionBorderFlashClock : LightThemeMentionBorderFlashClock)
                    : DarkThemeMentionBorderFlashClock;
            }
        }
        else if (isFederatedEnabled)
        {
            if (isBackground)
            {
                return isLight ? LightThemeFederatedBackgroundFlashClock : DarkThemeFederatedBackgroundFlashClock;
            }
            else
            {
                return isLight ? LightThemeFederatedBorderFlashClock : DarkThemeFederatedBorderFlashClock;
            }
        }
        else if (isExternal)
        {
            if (isBackground)
            {
                return isLight ? LightThemeExternalBackgroundFlashClock : DarkThemeExternalBackgroundFlashClock;
            }
            else
            {
                return isLight ? LightThemeExternalBorderFlashClock : DarkThemeExternalBorderFlashClock;
            }
        }
        else
        {
            // Normal highlight
            if (isBackground)
            {
                return isLight ? LightThemeNormalBackgroundFlashClock : DarkThemeNormalBackgroundFlashClock;
            }
            else
            {
                return isLight ? LightThemeNormalBorderFlashClock : DarkThemeNormalBorderFlashClock;
            }
        }
    }

    /// <summary>
    /// Removes any active animations from the target dependency property, restoring the base style value.
    /// </summary>
    /// <param name="target">The target UI object.</param>
    /// <param name="property">The dependency property to detach the animation from.</param>
    public static void RemoveAnimation(DependencyObject target, DependencyProperty property)
    {
        ((IAnimatable)target).ApplyAnimationClock(property, null);
    }
}
