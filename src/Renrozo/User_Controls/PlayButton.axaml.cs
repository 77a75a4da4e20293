/*
 * A user control for the play button whose nested builder produces the button's icon content at
 * run time. The builder stacks two 140-pixel rings and two 80-pixel images in one centred grid. It
 * gives them brushes and image sources through resource lookups, and binds each element's
 * visibility to the IsEnabled state of the nearest Button ancestor. The enabled and disabled
 * elements use opposite polarity, so one ring and one image show for each state.
 */
using Renrozo.Classes;
using Renrozo.UI;
using App.Resources;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using ReactiveUI.Avalonia;
using System;
using Avalonia.Interactivity;

namespace Renrozo.User_Controls;

public partial class PlayButton : ReactiveUserControl<UserVM>
{

   
    public PlayButton()
    {
        // Loads the control's XAML markup; the view model type comes from the ReactiveUserControl
        // base.
        InitializeComponent();
    }

    private class PlayIconTemplate
    {
        /// <summary>
        /// Builds a fresh grid on every call, so each templated button gets its own elements. The
        /// service provider is passed on to every compiled binding built here.
        /// </summary>
        public static object Build(IServiceProvider services)
        {
            var nameScope = new NameScope();
            var grid = new Grid
            {
                HorizontalAlignment = HorizontalAlignment.Center
            };
            // Attaching the scope to the grid lets template lookups find the four children by
            // name.
            NameScope.SetNameScope(grid, nameScope);

            // Ring shown while the hosting button is enabled
            var enabledCircle = new Ellipse
            {
                Name = ElementNames.EnabledCircle(),
                HorizontalAlignment = HorizontalAlignment.Center,
                Height = 140,
                Width = 140,
                Fill = Brushes.White,
                VerticalAlignment = VerticalAlignment.Center
            };
            nameScope.Register(ElementNames.EnabledCircle(), enabledCircle);
            // Resource observables update the brush when the resource changes, for example on a
            // theme switch, rather than reading it only once.
            enabledCircle.Bind(Shape.StrokeProperty, enabledCircle.GetResourceObservable(ElementNames.EnabledCircleStroke()));
            BindVisibleToButton(enabledCircle, true, services);
            grid.Children.Add(enabledCircle);

            // Ring shown while the hosting button is disabled
            var disabledCircle = new Ellipse
            {
                Name = ElementNames.DisabledCircle(),
                HorizontalAlignment = HorizontalAlignment.Center,
                Height = 140,
                Width = 140,
                VerticalAlignment = VerticalAlignment.Center
            };
            nameScope.Register(ElementNames.DisabledCircle(), disabledCircle);
            // The disabled ring has no fixed white fill, so both its fill and its stroke come from
            // resources.
            disabledCircle.Bind(Shape.FillProperty, disabledCircle.GetResourceObservable(ElementNames.DisabledCircleFill()));
            disabledCircle.Bind(Shape.StrokeProperty, disabledCircle.GetResourceObservable(ElementNames.DisabledCircleStroke()));
            BindVisibleToButton(disabledCircle, false, services);
            grid.Children.Add(disabledCircle);

            var enabledIcon = new Image
            {
                Name = ElementNames.EnabledIcon(),
                Stretch = Stretch.Uniform,
                Margin = new Thickness(0, 0, 4, 0),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Height = 80,
                Width = 80
            };
            nameScope.Register(ElementNames.EnabledIcon(), enabledIcon);
            enabledIcon.Bind(Image.SourceProperty, enabledIcon.GetResourceObservable(ElementNames.EnabledIconSource()));
            BindVisibleToButton(enabledIcon, true, services);
            grid.Children.Add(enabledIcon);

            var disabledIcon = new Image
            {
                Name = ElementNames.DisabledIcon(),
                Stretch = Stretch.Uniform,
                Margin = new Thickness(0, 0, 4, 0),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Height = 80,
                Width = 80
            };
            nameScope.Register(ElementNames.DisabledIcon(), disabledIcon);
            disabledIcon.Bind(Image.SourceProperty, disabledIcon.GetResourceObservable(ElementNames.DisabledIconSource()));
            BindVisibleToButton(disabledIcon, false, services);
            grid.Children.Add(disabledIcon);

            // Visibility stays unresolved until the grid sits under a Button, because the ancestor
            // search needs a live visual tree.
            return grid;
        }

        // Shows the target while the nearest Button ancestor is enabled, or while it is disabled
        private static void BindVisibleToButton(Control target, bool whenEnabled, IServiceProvider services)
        {
            var pathBuilder = new CompiledBindingPathBuilder();
            if (!whenEnabled)
            {
                // Putting a negation on the path makes the binding yield the opposite of
                // IsEnabled. With the button enabled, the target then resolves to hidden.
                pathBuilder = pathBuilder.Not();
            }

            // A depth of 0 picks the closest Button going up the visual tree, not a farther one.
            var path = pathBuilder
                .VisualAncestor(typeof(Button), 0)
                .Property(InputElement.IsEnabledProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
                .Build();

            // ProvideValue turns the path into a binding object, using the caller's service
            // provider as the markup context.
            var binding = new CompiledBindingExtension(path).ProvideValue(services);
            target.Bind(Visual.IsVisibleProperty, binding);
        }
    }
}
