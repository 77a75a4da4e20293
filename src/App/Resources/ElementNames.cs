namespace App.Resources;

/// <summary>
/// Names of the parts of a navigation button's state icon, and the keys of the resources that
/// paint them (App.axaml).
/// </summary>
public static class ElementNames
{
    public static string EnabledCircle() => nameof(EnabledCircle);
    public static string EnabledCircleStroke() => nameof(EnabledCircleStroke);
    public static string DisabledCircle() => nameof(DisabledCircle);
    public static string DisabledCircleFill() => nameof(DisabledCircleFill);
    public static string DisabledCircleStroke() => nameof(DisabledCircleStroke);
    public static string EnabledIcon() => nameof(EnabledIcon);
    public static string EnabledIconSource() => nameof(EnabledIconSource);
    public static string DisabledIcon() => nameof(DisabledIcon);
    public static string DisabledIconSource() => nameof(DisabledIconSource);
}
