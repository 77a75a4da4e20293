/*
 * Builds the icon that a navigation button shows, in code rather than markup. The result is a
 * centered grid that stacks two 30-unit circles under two 16-unit images. One circle and image
 * pair is visible while the nearest ancestor Button is enabled, and the other pair while it is
 * disabled. Brushes and image sources are bound to resource observables, so they follow resource
 * changes instead of being copied once.
 */
namespace Renrozo.UI.Controls;

using global::App.Resources;
using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Shapes;
using global::Avalonia.Data;
using global::Avalonia.Layout;
using global::Avalonia.Media;
using global::Avalonia.Media.Immutable;
using Renrozo.ViewModels;
using ReactiveUI.Avalonia;

public partial class NavButton : ReactiveUserControl<NavButtonView>
{
	public NavButton()
	{
		InitializeComponent();
		// Each instance gets its own NameScope, so the fixed element names registered by one
		// button never share a scope with another's.
		IconHost.Content = StateIconTemplate.Build(new NameScope());
	}

	private class StateIconTemplate
	{
		public static Control Build(INameScope nameScope)
		{
			var root = new Grid();
			// Template priority ranks below local values, so a value set directly on these
			// elements replaces these defaults.
			root.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);

			var enabledCircle = CreateCircle(nameScope, ElementNames.EnabledCircle(), visibleWhenEnabled: true);
			// Only the stroke of the enabled circle tracks a resource; its white fill is fixed.
			enabledCircle.SetValue(Shape.FillProperty, new ImmutableSolidColorBrush(Colors.White), BindingPriority.Template);
			enabledCircle.Bind(Shape.StrokeProperty, enabledCircle.GetResourceObservable(ElementNames.EnabledCircleStroke()));
			root.Children.Add(enabledCircle);

			var disabledCircle = CreateCircle(nameScope, ElementNames.DisabledCircle(), visibleWhenEnabled: false);
			disabledCircle.Bind(Shape.FillProperty, disabledCircle.GetResourceObservable(ElementNames.DisabledCircleFill()));
			disabledCircle.Bind(Shape.StrokeProperty, disabledCircle.GetResourceObservable(ElementNames.DisabledCircleStroke()));
			root.Children.Add(disabledCircle);

			// Grid children added later draw on top, so the icons sit over the circles.
			root.Children.Add(CreateIcon(nameScope, ElementNames.EnabledIcon(), ElementNames.EnabledIconSource(), visibleWhenEnabled: true));
			root.Children.Add(CreateIcon(nameScope, ElementNames.DisabledIcon(), ElementNames.DisabledIconSource(), visibleWhenEnabled: false));

			return root;
		}

		private static Ellipse CreateCircle(INameScope nameScope, string name, bool visibleWhenEnabled)
		{
			var circle = new Ellipse { Name = name };
			nameScope.Register(name, circle);
			circle.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
			circle.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
			circle.SetValue(Layoutable.HeightProperty, 30d, BindingPriority.Template);
			circle.SetValue(Layoutable.WidthProperty, 30d, BindingPriority.Template);
			BindVisibility(circle, visibleWhenEnabled);
			return circle;
		}

		private static Image CreateIcon(INameScope nameScope, string name, object sourceKey, bool visibleWhenEnabled)
		{
			var icon = new Image { Name = name };
			nameScope.Register(name, icon);
			icon.SetValue(Image.StretchProperty, Stretch.Uniform, BindingPriority.Template);
			icon.Bind(Image.SourceProperty, icon.GetResourceObservable(sourceKey));
			icon.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
			icon.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
			icon.SetValue(Layoutable.HeightProperty, 16d, BindingPriority.Template);
			icon.SetValue(Layoutable.WidthProperty, 16d, BindingPriority.Template);
			BindVisibility(icon, visibleWhenEnabled);
			return icon;
		}

		private static void BindVisibility(Control control, bool visibleWhenEnabled)
		{
			// The "!" negates IsEnabled, so each pair is visible in only one state. The source is
			// the nearest Button in the visual tree, so the binding has no value until the control
			// is attached under one.
			control.Bind(Visual.IsVisibleProperty, new Binding(visibleWhenEnabled ? "IsEnabled" : "!IsEnabled")
			{
				RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
				{
					AncestorType = typeof(Button),
					Tree = TreeType.Visual,
				},
			});
		}
	}
}
