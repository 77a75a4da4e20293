/*
 * Builds the visual content of a round button in code: a centered Grid that stacks two 30-unit
 * circles and two 16-unit icons in its single cell. In each pair, one element shows while the
 * nearest ancestor Button is enabled and the other shows while it is disabled, driven by the
 * binding from ButtonIsEnabled. Brushes and image sources come from resource lookups keyed by
 * ElementNames values. Each element is registered in the supplied name scope under the same name
 * it is given.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using App.Resources;

namespace Renrozo.Views;

public partial class RoundButtonView
{
    /// <summary>
    /// Stateless builder; each Build call creates a fresh element tree, so the tree can be built
    /// again for a new name scope.
    /// </summary>
    private static class RoundButtonContent
    {
        /// <summary>
        /// Adds the circles before the icons, so in the shared grid cell each icon draws on top of
        /// its circle; returns the grid without attaching it to anything.
        /// </summary>
        public static Control Build(INameScope nameScope)
        {
            var grid = new Grid();
            // Template priority lets a local value set later on these elements take precedence
            // over these defaults.
            grid.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);

            // Circle shown while the button is enabled
            var enabledCircle = new Ellipse();
            grid.Children.Add(enabledCircle);
            enabledCircle.Name = ElementNames.똲똢();
            // Registers the element under the exact name just assigned, so a lookup by that name
            // in the scope returns this element.
            nameScope.Register(ElementNames.똲똢(), enabledCircle);
            enabledCircle.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
            enabledCircle.SetValue(Layoutable.HeightProperty, 30d, BindingPriority.Template);
            enabledCircle.SetValue(Layoutable.WidthProperty, 30d, BindingPriority.Template);
            enabledCircle.SetValue(Shape.FillProperty, new ImmutableSolidColorBrush(Colors.White), BindingPriority.Template);
            // The resource observable re-resolves from this element's place in the tree, so the
            // stroke updates when the resource changes or becomes reachable.
            enabledCircle.Bind(Shape.StrokeProperty, enabledCircle.GetResourceObservable(ElementNames.뙠똶()), BindingPriority.Template);
            enabledCircle.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
            // Passing false keeps the raw IsEnabled value: an enabled Button gives true, so this
            // circle shows.
            enabledCircle.Bind(Visual.IsVisibleProperty, ButtonIsEnabled(false));

            // Circle shown while the button is disabled
            var disabledCircle = new Ellipse();
            grid.Children.Add(disabledCircle);
            disabledCircle.Name = ElementNames.똲똨();
            nameScope.Register(ElementNames.똲똨(), disabledCircle);
            disabledCircle.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
            disabledCircle.SetValue(Layoutable.HeightProperty, 30d, BindingPriority.Template);
            disabledCircle.SetValue(Layoutable.WidthProperty, 30d, BindingPriority.Template);
            disabledCircle.Bind(Shape.FillProperty, disabledCircle.GetResourceObservable(ElementNames.똲똘()), BindingPriority.Template);
            disabledCircle.Bind(Shape.StrokeProperty, disabledCircle.GetResourceObservable(ElementNames.뙠뙈()), BindingPriority.Template);
            disabledCircle.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
            // Passing true negates the value, so this circle shows only when the Button is
            // disabled; at any moment exactly one circle of the pair is visible.
            disabledCircle.Bind(Visual.IsVisibleProperty, ButtonIsEnabled(true));

            // Icon shown while the button is enabled
            var enabledIcon = new Image();
            grid.Children.Add(enabledIcon);
            enabledIcon.Name = ElementNames.뙉뙍();
            nameScope.Register(ElementNames.뙉뙍(), enabledIcon);
            enabledIcon.SetValue(Image.StretchProperty, Stretch.Uniform, BindingPriority.Template);
            enabledIcon.Bind(Image.SourceProperty, enabledIcon.GetResourceObservable(ElementNames.뙉뗾()), BindingPriority.Template);
            enabledIcon.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
            enabledIcon.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
            // The 16-unit size keeps the icon inside the 30-unit circle, and Uniform stretch
            // preserves the image's aspect ratio within that box.
            enabledIcon.SetValue(Layoutable.HeightProperty, 16d, BindingPriority.Template);
            enabledIcon.SetValue(Layoutable.WidthProperty, 16d, BindingPriority.Template);
            enabledIcon.Bind(Visual.IsVisibleProperty, ButtonIsEnabled(false));

            // Icon shown while the button is disabled
            var disabledIcon = new Image();
            grid.Children.Add(disabledIcon);
            disabledIcon.Name = ElementNames.뙉뙠();
            nameScope.Register(ElementNames.뙉뙠(), disabledIcon);
            disabledIcon.SetValue(Image.StretchProperty, Stretch.Uniform, BindingPriority.Template);
            // Uses a different resource key from the enabled icon, so the disabled state can show
            // different artwork.
            disabledIcon.Bind(Image.SourceProperty, disabledIcon.GetResourceObservable(ElementNames.뙉뙫()), BindingPriority.Template);
            disabledIcon.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
            disabledIcon.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
            disabledIcon.SetValue(Layoutable.HeightProperty, 16d, BindingPriority.Template);
            disabledIcon.SetValue(Layoutable.WidthProperty, 16d, BindingPriority.Template);
            disabledIcon.Bind(Visual.IsVisibleProperty, ButtonIsEnabled(true));

            return grid;
        }

        /// <summary>
        /// Binds to IsEnabled on the nearest Button found by walking up the visual tree, rather
        /// than the logical tree.
        /// </summary>
        private static Binding ButtonIsEnabled(bool inverted)
        {
            var binding = new Binding(nameof(InputElement.IsEnabled))
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(Button),
                    Tree = TreeType.Visual
                },
                Priority = BindingPriority.Template
            };
            if (inverted)
            {
                // With Not, an enabled Button (true) yields false, hiding the element.
                binding.Converter = BoolConverters.Not;
            }
            return binding;
        }
    }
}
