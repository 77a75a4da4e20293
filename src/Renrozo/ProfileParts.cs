// The rest of Renrozo.ProfileView (ProfileView.axaml.cs): the profile page built in code, its plans
// the backend's (monthly under a year, yearly from a year), as plan cards (PlanCard) whose tap opens the
// checkout; "manage account" opens the customer page, logout signs out.
global using MonthlyPlan = Models.PlanCardInfo;
global using YearlyPlan = Models.PlanCardInfo;
using System.Collections.ObjectModel;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Threading;

namespace Renrozo
{
    public partial class ProfileView
    {
        public ProfileView() => InitializeComponent();

        private static class Data
        {
            private static readonly ObservableCollection<MonthlyPlan> monthly = new();
            private static readonly ObservableCollection<YearlyPlan> yearly = new();

            public static ObservableCollection<MonthlyPlan> MonthlyPlans()
            {
                _ = LoadAsync();
                return monthly;
            }

            public static ObservableCollection<YearlyPlan> YearlyPlans() => yearly;

            private static async Task LoadAsync()
            {
                var plans = await Pages.AccountController.PlansAsync();
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    monthly.Clear();
                    yearly.Clear();
                    foreach (var plan in plans)
                        (plan.SubscriptionDays >= 365 ? yearly : monthly).Add(Pages.AccountController.Card(plan));
                });
            }
        }

        private static Panel? CreateMonthlyPlansPanel() => new StackPanel { Orientation = Orientation.Horizontal };

        private static Panel? CreateYearlyPlansPanel() => new StackPanel { Orientation = Orientation.Horizontal };

        private Control CreateMonthlyPlanItem(MonthlyPlan plan) => CreatePlanCard(plan);

        private Control CreateYearlyPlanItem(YearlyPlan plan) => CreatePlanCard(plan);

        private static Control CreatePlanCard(global::Models.PlanCardInfo plan)
        {
            var card = new global::Views.PlanCard
            {
                PrezzoText = plan.PrezzoText, NomeText = plan.NomeText, Descriptions = plan.Descriptions, QuantitaText = plan.QuantitaText,
                DiscountDescriptionText = plan.DiscountDescriptionText, OriginalPriceText = plan.OriginalPriceText,
                Margin = new global::Avalonia.Thickness(0, 16, 16, 16), Cursor = new global::Avalonia.Input.Cursor(global::Avalonia.Input.StandardCursorType.Hand),
            };
            card.Tapped += (_, _) => new Renrozo_Desktop.Views.AbbonamentiPageModel().OpenCheckoutLink(plan.Plan);
            return card;
        }

        private void OpenProfileSite(object? sender, RoutedEventArgs e) => new Renrozo_Desktop.Views.AbbonamentiPageModel().OpenCustomerInfoPage();

        private async void LogOut(object? sender, RoutedEventArgs e) => await Renrozo.Common.Utils.Lib.API.LoginController.LogoutAsync();

        /// <summary>The period buttons switch between the monthly and the yearly plans, and their classes.</summary>
        private void SwitchPlanPeriod(object? sender, RoutedEventArgs e)
        {
            if (sender is not Button { Parent: StackPanel periods } chosen || periods.Parent is not Grid plans)
                return;
            var monthlyChosen = periods.Children.IndexOf(chosen) == 0;
            var lists = plans.Children.OfType<Grid>().Last().Children.OfType<ItemsControl>().ToList();
            lists[0].IsVisible = monthlyChosen;
            lists[1].IsVisible = !monthlyChosen;
            foreach (var button in periods.Children.OfType<Button>())
            {
                var on = button == chosen;
                button.Classes.Set("accent", on);
                button.Classes.Set("secondary", !on);
            }
        }
    }
}

namespace Renrozo
{
    using global::Avalonia;
    using global::Avalonia.Media;

    /// <summary>A usage ring: the arc of the percentage used, from the top clockwise, with a text inside.</summary>
    public class CircularProgressBar : Control
    {
        public static readonly StyledProperty<double> PercentageProperty = AvaloniaProperty.Register<CircularProgressBar, double>(nameof(Percentage));
        public static readonly StyledProperty<IBrush?> StrokeProperty = AvaloniaProperty.Register<CircularProgressBar, IBrush?>(nameof(Stroke), Brushes.SteelBlue);
        public static readonly StyledProperty<double> StrokeThicknessProperty = AvaloniaProperty.Register<CircularProgressBar, double>(nameof(StrokeThickness), 1);
        /// <summary>Rounded arc ends when above zero.</summary>
        public static readonly StyledProperty<double> RadiusProperty = AvaloniaProperty.Register<CircularProgressBar, double>(nameof(Radius));
        public static readonly StyledProperty<string?> InnerTextProperty = AvaloniaProperty.Register<CircularProgressBar, string?>(nameof(InnerText));

        static CircularProgressBar() => AffectsRender<CircularProgressBar>(PercentageProperty, StrokeProperty, StrokeThicknessProperty, RadiusProperty, InnerTextProperty);

        public double Percentage { get => GetValue(PercentageProperty); set => SetValue(PercentageProperty, value); }
        public IBrush? Stroke { get => GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }
        public double StrokeThickness { get => GetValue(StrokeThicknessProperty); set => SetValue(StrokeThicknessProperty, value); }
        public double Radius { get => GetValue(RadiusProperty); set => SetValue(RadiusProperty, value); }
        public string? InnerText { get => GetValue(InnerTextProperty); set => SetValue(InnerTextProperty, value); }

        public override void Render(DrawingContext context)
        {
            var center = new Point(Bounds.Width / 2, Bounds.Height / 2);
            var radius = Math.Min(Bounds.Width, Bounds.Height) / 2 - StrokeThickness;
            if (radius <= 0)
                return;
            var pen = new Pen(Stroke, StrokeThickness, lineCap: Radius > 0 ? PenLineCap.Round : PenLineCap.Flat);
            var sweep = Math.Clamp(double.IsNaN(Percentage) ? 0 : Percentage, 0, 100) / 100 * 2 * Math.PI;
            if (sweep >= 2 * Math.PI - 1e-6)
                context.DrawEllipse(null, pen, center, radius, radius);
            else if (sweep > 0)
            {
                var geometry = new StreamGeometry();
                using (var arc = geometry.Open())
                {
                    arc.BeginFigure(new Point(center.X, center.Y - radius), false);
                    arc.ArcTo(new Point(center.X + radius * Math.Sin(sweep), center.Y - radius * Math.Cos(sweep)), new Size(radius, radius), 0, sweep > Math.PI, SweepDirection.Clockwise);
                }
                context.DrawGeometry(null, pen, geometry);
            }
            if (!string.IsNullOrEmpty(InnerText))
            {
                var text = new FormattedText(InnerText, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, Typeface.Default, radius * 0.6, Stroke);
                context.DrawText(text, new Point(center.X - text.Width / 2, center.Y - text.Height / 2));
            }
        }
    }
}
