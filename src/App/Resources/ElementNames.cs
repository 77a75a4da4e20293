/*
 * Each method returns its own name through nameof, so the string is fixed at compile time and
 * always equals the member name. The later methods are aliases that call one of the first nine, so
 * every method in the class returns one of those nine strings.
 */
namespace App.Resources;

/// <summary>
/// Names of the parts of a navigation button's state icon, and the keys of the resources that
/// paint them (App.axaml).
/// </summary>
public static class ElementNames
{
    /// <summary>
    /// nameof yields "EnabledCircle" here. Renaming the method changes the returned string too, so
    /// every alias below and every lookup made with this value changes with it.
    /// </summary>
    public static string EnabledCircle() => nameof(EnabledCircle);
    public static string EnabledCircleStroke() => nameof(EnabledCircleStroke);
    public static string DisabledCircle() => nameof(DisabledCircle);
    public static string DisabledCircleFill() => nameof(DisabledCircleFill);
    public static string DisabledCircleStroke() => nameof(DisabledCircleStroke);
    public static string EnabledIcon() => nameof(EnabledIcon);
    public static string EnabledIconSource() => nameof(EnabledIconSource);
    public static string DisabledIcon() => nameof(DisabledIcon);
    public static string DisabledIconSource() => nameof(DisabledIconSource);
    // The same parts under the names the other round buttons use (PlayerView, AssetDetailsView,
    // RoundButtonView), painted by the same resources.
    public static string EnabledRingName() => EnabledCircle();
    public static string EnabledRingStrokeKey() => EnabledCircleStroke();
    public static string DisabledRingName() => DisabledCircle();
    public static string DisabledRingFillKey() => DisabledCircleFill();
    public static string DisabledRingStrokeKey() => DisabledCircleStroke();
    public static string EnabledIconName() => EnabledIcon();
    public static string EnabledIconKey() => EnabledIconSource();
    public static string DisabledIconName() => DisabledIcon();
    public static string DisabledIconKey() => DisabledIconSource();
    /// <summary>
    /// This third set of aliases covers only the five circle parts. For example, EnabledIndicator()
    /// returns "EnabledCircle" and DisabledFill() returns "DisabledCircleFill".
    /// </summary>
    public static string EnabledIndicator() => EnabledCircle();
    public static string EnabledStroke() => EnabledCircleStroke();
    public static string DisabledIndicator() => DisabledCircle();
    public static string DisabledFill() => DisabledCircleFill();
    public static string DisabledStroke() => DisabledCircleStroke();
    /// <summary>
    /// These nine return the first nine strings in the same order. For example, 똲똢() gives
    /// "EnabledCircle" and 뙉뙫() gives "DisabledIconSource".
    /// </summary>
    public static string 똲똢() => EnabledCircle();
    public static string 뙠똶() => EnabledCircleStroke();
    public static string 똲똨() => DisabledCircle();
    public static string 똲똘() => DisabledCircleFill();
    public static string 뙠뙈() => DisabledCircleStroke();
    public static string 뙉뙍() => EnabledIcon();
    public static string 뙉뗾() => EnabledIconSource();
    public static string 뙉뙠() => DisabledIcon();
    public static string 뙉뙫() => DisabledIconSource();
}
