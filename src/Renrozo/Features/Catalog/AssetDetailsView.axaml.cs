/*
 * Builds in code a centered indicator that shows one circle-and-icon pair while the nearest
 * ancestor Button is enabled, and another pair while it is disabled. BuildStateIndicator stacks
 * four elements in a Grid, registers each by name in a scope owned by the grid, and binds their
 * brushes and image sources to resources looked up by key. ParentButtonEnabled supplies each
 * element's visibility binding, negated for the disabled pair, so the two pairs appear in opposite
 * button states.
 */
using Renrozo.ViewModels;
using System;
using Refit;
using ReactiveUI.Avalonia;
using Avalonia.Media.Imaging;
using Avalonia;
using System.Collections.Concurrent;
using App.Resources;
using Renrozo.Features.Editor;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Threading;
using Avalonia.Media;

namespace Renrozo.Features.Catalog
{
    public partial class AssetDetailsView : ReactiveUserControl<AssetDetailsViewModel>
    {
        private partial class Templates
        {
            /// <summary>
            /// Each call builds a new element tree and returns the Grid typed as object.
            /// </summary>
            public static object BuildStateIndicator(IServiceProvider services)
            {
                var grid = new Grid
                {
                    HorizontalAlignment = HorizontalAlignment.Center
                };
                // Giving the grid its own name scope keeps the four element names local to this
                // instance, so several indicators can exist without their names clashing.
                var nameScope = new NameScope();
                NameScope.SetNameScope(grid, nameScope);

                var enabledIndicator = new Ellipse
                {
                    Name = ElementNames.EnabledIndicator(),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Height = 30d,
                    Width = 30d,
                    Fill = Brushes.White,
                    VerticalAlignment = VerticalAlignment.Center
                };
                // Children draw in the order they are added, so the icons added later sit on top
                // of the circles.
                grid.Children.Add(enabledIndicator);
                nameScope.Register(enabledIndicator.Name, enabledIndicator);
                // The resource observable emits again when the keyed resource changes or resolves
                // differently, so the stroke follows theme or resource updates.
                enabledIndicator.Bind(Shape.StrokeProperty, enabledIndicator.GetResourceObservable(ElementNames.EnabledStroke()));
                // With negate false, this circle shows only while the ancestor Button's IsEnabled
                // is true.
                enabledIndicator.Bind(Visual.IsVisibleProperty, ParentButtonEnabled(false));

                var disabledIndicator = new Ellipse
                {
                    Name = ElementNames.DisabledIndicator(),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Height = 30d,
                    Width = 30d,
                    VerticalAlignment = VerticalAlignment.Center
                };
                grid.Children.Add(disabledIndicator);
                nameScope.Register(disabledIndicator.Name, disabledIndicator);
                disabledIndicator.Bind(Shape.FillProperty, disabledIndicator.GetResourceObservable(ElementNames.DisabledFill()));
                disabledIndicator.Bind(Shape.StrokeProperty, disabledIndicator.GetResourceObservable(ElementNames.DisabledStroke()));
                // With negate true, IsEnabled false becomes true through the Not converter, so
                // this circle shows and the enabled circle hides.
                disabledIndicator.Bind(Visual.IsVisibleProperty, ParentButtonEnabled(true));

                // The 18-wide icon fits inside the 30-wide circle, shifted 2 to the right by its
                // left margin.
                var enabledIcon = new Image
                {
                    Name = ElementNames.EnabledIcon(),
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Width = 18d,
                    Margin = new Thickness(2d, 0d, 0d, 0d)
                };
                grid.Children.Add(enabledIcon);
                nameScope.Register(enabledIcon.Name, enabledIcon);
                enabledIcon.Bind(Image.SourceProperty, enabledIcon.GetResourceObservable(ElementNames.EnabledIconSource()));
                enabledIcon.Bind(Visual.IsVisibleProperty, ParentButtonEnabled(false));

                var disabledIcon = new Image
                {
                    Name = ElementNames.DisabledIcon(),
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Width = 18d,
                    Margin = new Thickness(2d, 0d, 0d, 0d)
                };
                grid.Children.Add(disabledIcon);
                nameScope.Register(disabledIcon.Name, disabledIcon);
                disabledIcon.Bind(Image.SourceProperty, disabledIcon.GetResourceObservable(ElementNames.DisabledIconSource()));
                disabledIcon.Bind(Visual.IsVisibleProperty, ParentButtonEnabled(true));

                return grid;
            }

            /// <summary>
            /// Walks up the visual tree to the nearest Button and reads its IsEnabled; a null
            /// converter passes the value through unchanged.
            /// </summary>
            private static Binding ParentButtonEnabled(bool negate)
            {
                return new Binding(nameof(InputElement.IsEnabled))
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                    {
                        AncestorType = typeof(Button),
                        Tree = TreeType.Visual
                    },
                    Converter = negate ? BoolConverters.Not : null
                };
            }
        }
    }
}
