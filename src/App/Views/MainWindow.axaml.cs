/*
 * Builds the player view's button content in code rather than markup. The play-button content is a
 * grid that stacks two rings and two icons in one cell. One ring and one icon show while the
 * enclosing Button is enabled, and the other pair shows while it is disabled. Brushes and images
 * come from resource-key observables, so they follow resource lookup changes. A fixed-height
 * spacer is also provided.
 */
using System;
using App.Resources;
using App.ViewModels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.VisualTree;
using ReactiveUI;
using ReactiveUI.Avalonia;
using AvaloniaProgressRing;

namespace App.Views;

public partial class PlayerView : ReactiveUserControl<PlayerViewModel>
{
    public PlayerView()
    {
        this.InitializeComponent();
    }

    private static class Templates
    {
        public static object BuildPlayButtonContent(IServiceProvider serviceProvider)
        {
            // Each call gets a fresh scope on its own grid, so the four registered names resolve
            // inside this content and don't clash between instances or with the view's names.
            var nameScope = new NameScope();
            var grid = new Grid
            {
                HorizontalAlignment = HorizontalAlignment.Center
            };
            NameScope.SetNameScope(grid, nameScope);

            var enabledRing = new Ellipse
            {
                Name = ElementNames.EnabledRingName(),
                HorizontalAlignment = HorizontalAlignment.Center,
                Height = 40,
                Width = 40,
                Fill = new ImmutableSolidColorBrush(Colors.White),
                VerticalAlignment = VerticalAlignment.Center
            };
            nameScope.Register(ElementNames.EnabledRingName(), enabledRing);
            BindResource(enabledRing, Shape.StrokeProperty, ElementNames.EnabledRingStrokeKey());
            // Shown only while the nearest ancestor Button is enabled. The disabled ring below is
            // the reverse.
            ShowForButtonState(enabledRing, true);
            grid.Children.Add(enabledRing);

            var disabledRing = new Ellipse
            {
                Name = ElementNames.DisabledRingName(),
                HorizontalAlignment = HorizontalAlignment.Center,
                Height = 40,
                Width = 40,
                VerticalAlignment = VerticalAlignment.Center
            };
            nameScope.Register(ElementNames.DisabledRingName(), disabledRing);
            BindResource(disabledRing, Shape.FillProperty, ElementNames.DisabledRingFillKey());
            BindResource(disabledRing, Shape.StrokeProperty, ElementNames.DisabledRingStrokeKey());
            ShowForButtonState(disabledRing, false);
            grid.Children.Add(disabledRing);

            // The icons are 28 wide inside 40-wide rings. Because the grid puts every child in the
            // same cell, add order draws each icon above the rings.
            var enabledIcon = new Image
            {
                Name = ElementNames.EnabledIconName(),
                Stretch = Stretch.Uniform,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Height = 28,
                Width = 28
            };
            nameScope.Register(ElementNames.EnabledIconName(), enabledIcon);
            BindResource(enabledIcon, Image.SourceProperty, ElementNames.EnabledIconKey());
            ShowForButtonState(enabledIcon, true);
            grid.Children.Add(enabledIcon);

            var disabledIcon = new Image
            {
                Name = ElementNames.DisabledIconName(),
                Stretch = Stretch.Uniform,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Height = 28,
                Width = 28
            };
            nameScope.Register(ElementNames.DisabledIconName(), disabledIcon);
            BindResource(disabledIcon, Image.SourceProperty, ElementNames.DisabledIconKey());
            ShowForButtonState(disabledIcon, false);
            grid.Children.Add(disabledIcon);

            return grid;
        }

        public static object BuildSpacer(IServiceProvider serviceProvider)
        {
            // An empty control that only reserves 60 units of height.
            return new Control
            {
                Height = 60
            };
        }

        private static void BindResource(Control control, AvaloniaProperty property, object key)
        {
            // Binding to the observable, not a one-time lookup, re-applies the value whenever the
            // key resolves differently, such as once attached where the resource exists.
            control.Bind(property, control.GetResourceObservable(key));
        }

        private static void ShowForButtonState(Control control, bool visibleWhenEnabled)
        {
            // Each control has its own captured subscription, shared by the attach and detach
            // handlers.
            IDisposable? subscription = null;

            control.AttachedToVisualTree += (_, _) =>
            {
                // Disposing first keeps a re-attached control from holding two subscriptions.
                subscription?.Dispose();
                // With no Button ancestor, the subscription stays null and IsVisible is left
                // unchanged.
                var button = control.FindAncestorOfType<Button>();
                subscription = button?
                    .GetObservable(InputElement.IsEnabledProperty)
                    .Subscribe(isEnabled => control.IsVisible = isEnabled == visibleWhenEnabled);
            };

            control.DetachedFromVisualTree += (_, _) =>
            {
                // Stops reacting to a Button that may no longer be an ancestor.
                subscription?.Dispose();
                subscription = null;
            };
        }
    }
}
