/*
 * Builds Avalonia styles in code for CheckBox controls marked with the "DefaultCheckBox" or
 * "LoginCheckBox" class and adds them to the Styles collection the caller passes in. Each style
 * pairs a selector chain (control type, style class, optional pseudo-classes, then a part inside
 * the control's template) with a list of setters. Four small helpers make the selector, wrap the
 * setters in a Style, make solid brushes from ARGB values, and make setters that read the
 * "TextForeground" or "DisabledGray" resources at runtime. The order of the Add calls matters,
 * because a later matching style overrides an earlier one for the same property.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Path = Avalonia.Controls.Shapes.Path;

namespace CompiledAvaloniaXaml
{
    public partial class CompiledStyles
    {
        /// <summary>
        /// The value is ARGB, so the leading 00 alpha byte makes this brush fully transparent
        /// whatever its RGB bytes.
        /// </summary>
        private const uint CheckBoxTransparent = 0x00FFFFFF;
        /// <summary>
        /// Alpha 0x54 is 84 of 255, so this is black at about 33% opacity, used for the hover
        /// border and glyph.
        /// </summary>
        private const uint CheckBoxHoverShade = 0x54000000;
        private const uint CheckBoxWhite = 0xFFFFFFFF;

        /// <summary>
        /// Adds 13 DefaultCheckBox styles, then 9 LoginCheckBox styles. Default colours come from
        /// resources, while Login uses fixed white, so only the Default ones follow a change to the
        /// "TextForeground" resource.
        /// </summary>
        public static void PopulateCheckBoxStyles(IServiceProvider serviceProvider, Styles styles)
        {
            styles.Add(CheckBoxStyle(CheckBoxSelector("DefaultCheckBox"),
                new Setter(TemplatedControl.BackgroundProperty, CheckBoxBrush(CheckBoxTransparent)),
                CheckBoxDynamicSetter(TemplatedControl.ForegroundProperty, "TextForeground")));

            // Template() moves the match into the CheckBox's own template, so OfType(Border) hits
            // the template's Border and not borders inside user content.
            styles.Add(CheckBoxStyle(CheckBoxSelector("DefaultCheckBox").Template().OfType(typeof(Border)),
                CheckBoxDynamicSetter(Border.BorderBrushProperty, "TextForeground")));

            // The label is centred vertically next to the box, and the 4-unit left margin keeps it
            // off the box.
            styles.Add(CheckBoxStyle(CheckBoxSelector("DefaultCheckBox").Template().OfType(typeof(ContentPresenter)),
                new Setter(ContentPresenter.BackgroundProperty, CheckBoxBrush(CheckBoxTransparent)),
                new Setter(ContentPresenter.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                new Setter(Layoutable.MarginProperty, new Thickness(4, 0, 0, 0))));

            // The chain is type, class, :pointerover, template, part, so the hover shade applies
            // only while the pointer is over that CheckBox.
            styles.Add(CheckBoxStyle(CheckBoxSelector("DefaultCheckBox").Class(":pointerover").Template().OfType(typeof(Border)),
                new Setter(Border.BorderBrushProperty, CheckBoxBrush(CheckBoxHoverShade))));

            styles.Add(CheckBoxStyle(CheckBoxSelector("DefaultCheckBox").Class(":pointerover").Template().OfType(typeof(Path)),
                new Setter(Shape.FillProperty, CheckBoxBrush(CheckBoxHoverShade))));

            styles.Add(CheckBoxStyle(CheckBoxSelector("DefaultCheckBox").Class(":pointerover").Template().OfType(typeof(ContentPresenter)),
                CheckBoxDynamicSetter(TextBlock.ForegroundProperty, "TextForeground")));

            // When checked, the box border and background become invisible, so only the Path glyph
            // filled by the next style stays visible.
            styles.Add(CheckBoxStyle(CheckBoxSelector("DefaultCheckBox").Class(":checked").Template().OfType(typeof(Border)),
                new Setter(Border.BorderBrushProperty, CheckBoxBrush(CheckBoxTransparent)),
                new Setter(Border.BackgroundProperty, CheckBoxBrush(CheckBoxTransparent))));

            styles.Add(CheckBoxStyle(CheckBoxSelector("DefaultCheckBox").Class(":checked").Template().OfType(typeof(Path)),
                CheckBoxDynamicSetter(Shape.FillProperty, "TextForeground")));

            styles.Add(CheckBoxStyle(CheckBoxSelector("DefaultCheckBox").Class(":disabled").Template().OfType(typeof(ContentPresenter)),
                CheckBoxDynamicSetter(TextBlock.ForegroundProperty, "DisabledGray")));

            styles.Add(CheckBoxStyle(CheckBoxSelector("DefaultCheckBox").Class(":disabled"),
                CheckBoxDynamicSetter(TemplatedControl.ForegroundProperty, "DisabledGray"),
                new Setter(TemplatedControl.BackgroundProperty, CheckBoxBrush(CheckBoxTransparent))));

            styles.Add(CheckBoxStyle(CheckBoxSelector("DefaultCheckBox").Class(":disabled").Template().OfType(typeof(Border)),
                CheckBoxDynamicSetter(Border.BorderBrushProperty, "DisabledGray")));

            // This comes after the :disabled Border style, so a disabled and checked box keeps its
            // transparent border instead of DisabledGray, because the later style wins.
            styles.Add(CheckBoxStyle(CheckBoxSelector("DefaultCheckBox").Class(":disabled").Class(":checked").Template().OfType(typeof(Border)),
                new Setter(Border.BorderBrushProperty, CheckBoxBrush(CheckBoxTransparent))));

            styles.Add(CheckBoxStyle(CheckBoxSelector("DefaultCheckBox").Class(":disabled").Class(":checked").Template().OfType(typeof(Path)),
                CheckBoxDynamicSetter(Shape.FillProperty, "DisabledGray")));

            // Foreground is a fixed white brush rather than a resource lookup, so this variant
            // does not react to resource changes.
            styles.Add(CheckBoxStyle(CheckBoxSelector("LoginCheckBox"),
                new Setter(TemplatedControl.BackgroundProperty, CheckBoxBrush(CheckBoxTransparent)),
                new Setter(TemplatedControl.ForegroundProperty, CheckBoxBrush(CheckBoxWhite))));

            styles.Add(CheckBoxStyle(CheckBoxSelector("LoginCheckBox").Template().OfType(typeof(Border)),
                new Setter(Border.BorderBrushProperty, CheckBoxBrush(CheckBoxWhite))));

            styles.Add(CheckBoxStyle(CheckBoxSelector("LoginCheckBox").Template().OfType(typeof(ContentPresenter)),
                new Setter(ContentPresenter.BackgroundProperty, CheckBoxBrush(CheckBoxTransparent)),
                new Setter(ContentPresenter.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                new Setter(Layoutable.MarginProperty, new Thickness(4, 0, 0, 0))));

            styles.Add(CheckBoxStyle(CheckBoxSelector("LoginCheckBox").Class(":pointerover").Template().OfType(typeof(Border)),
                new Setter(Border.BorderBrushProperty, CheckBoxBrush(CheckBoxHoverShade))));

            styles.Add(CheckBoxStyle(CheckBoxSelector("LoginCheckBox").Class(":pointerover").Template().OfType(typeof(Path)),
                new Setter(Shape.FillProperty, CheckBoxBrush(CheckBoxHoverShade))));

            // On hover the label stays white, while the hover shade applies only to the border and
            // glyph.
            styles.Add(CheckBoxStyle(CheckBoxSelector("LoginCheckBox").Class(":pointerover").Template().OfType(typeof(ContentPresenter)),
                new Setter(TextBlock.ForegroundProperty, CheckBoxBrush(CheckBoxWhite))));

            styles.Add(CheckBoxStyle(CheckBoxSelector("LoginCheckBox").Class(":checked").Template().OfType(typeof(Border)),
                new Setter(Border.BorderBrushProperty, CheckBoxBrush(CheckBoxTransparent)),
                new Setter(Border.BackgroundProperty, CheckBoxBrush(CheckBoxTransparent))));

            // Disabled Login boxes drop the fixed white and take "DisabledGray" from resources,
            // like the Default set.
            styles.Add(CheckBoxStyle(CheckBoxSelector("LoginCheckBox").Class(":disabled"),
                CheckBoxDynamicSetter(TemplatedControl.ForegroundProperty, "DisabledGray"),
                new Setter(TemplatedControl.BackgroundProperty, CheckBoxBrush(CheckBoxTransparent))));

            styles.Add(CheckBoxStyle(CheckBoxSelector("LoginCheckBox").Class(":disabled").Template().OfType(typeof(ContentPresenter)),
                CheckBoxDynamicSetter(TextBlock.ForegroundProperty, "DisabledGray")));
        }

        // Class selectors add to the selector they are given, so each style gets a fresh one.
        private static Selector CheckBoxSelector(string className)
        {
            // Passing null as the previous selector starts a new chain rooted at the CheckBox
            // type.
            return Selectors.OfType(null, typeof(CheckBox)).Class(className);
        }

        /// <summary>
        /// Adds the setters in the order they are given. When two setters target the same property,
        /// the later one is applied last.
        /// </summary>
        private static Style CheckBoxStyle(Selector selector, params Setter[] setters)
        {
            Style style = new Style { Selector = selector };
            foreach (Setter setter in setters)
            {
                style.Add(setter);
            }
            return style;
        }

        /// <summary>
        /// An immutable brush can be shared by every style that uses it, because none of its values
        /// can change.
        /// </summary>
        private static ImmutableSolidColorBrush CheckBoxBrush(uint color)
        {
            return new ImmutableSolidColorBrush(color);
        }

        /// <summary>
        /// The DynamicResourceExtension looks up resourceKey from the styled control's resource
        /// scope at runtime, so the property updates if that resource is replaced later.
        /// </summary>
        private static Setter CheckBoxDynamicSetter(AvaloniaProperty property, string resourceKey)
        {
            return new Setter(property, new DynamicResourceExtension(resourceKey));
        }
    }
}
