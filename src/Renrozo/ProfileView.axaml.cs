/*
 * Builds the profile screen in code: a scroll viewer holds a three-column grid whose fixed
 * 560-pixel middle column carries the account details, the usage rings and the monthly and yearly
 * plan lists. InitializeComponent puts the tree together from small static factories for text,
 * separators, usage panels, period buttons and fade styles. Each factory routes brushes and radii
 * through BindResource, so they follow the theme's resources. Rows are placed by top margins
 * inside shared grids rather than by row definitions, so moving a row means shifting its label,
 * value and separator together.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Renrozo.Models;
using Renrozo.ViewModels;
using ReactiveUI.Avalonia;
using Texts = Renrozo.Resources.Resources;

namespace Renrozo;

/// <summary>
/// Profile user control
/// </summary>
public partial class ProfileView : ReactiveUserControl<MainViewModel>
{
    /// <summary>
    /// Builds the profile layout
    /// </summary>
    private void InitializeComponent()
    {
        Resources = new ResourceDictionary { ["ControlContentThemeFontSize"] = 15d };

        var layout = new Grid
        {
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Center,
            ColumnDefinitions =
            {
                new ColumnDefinition(),
                new ColumnDefinition(560, GridUnitType.Pixel),
                new ColumnDefinition()
            }
        };

        Content = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Content = layout
        };

        // Account information
        var profile = new Grid
        {
            VerticalAlignment = VerticalAlignment.Top,
            ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition() }
        };
        Grid.SetColumn(profile, 1);
        layout.Children.Add(profile);

        var title = CreateText(Texts.Profile, 24, FontWeight.Bold, new Thickness(0, 0, 300, 0));
        Grid.SetColumn(title, 0);
        profile.Children.Add(title);

        var details = new Grid { VerticalAlignment = VerticalAlignment.Top };
        Grid.SetColumn(details, 0);
        profile.Children.Add(details);

        details.Children.Add(CreateText(Texts.Name, 16, FontWeight.Normal, new Thickness(4, 50, 220, 0)));
        var nameValue = CreateText("-", 16, FontWeight.Normal, new Thickness(0, 50, 4, 0));
        nameValue.HorizontalAlignment = HorizontalAlignment.Right;
        details.Children.Add(nameValue);
        details.Children.Add(CreateSeparator(64));

        details.Children.Add(CreateText(Texts.Email, 16, FontWeight.Normal, new Thickness(4, 100, 220, 0)));
        var emailValue = CreateText("user@example.com", 16, FontWeight.Normal, new Thickness(0, 100, 4, 0));
        emailValue.TextAlignment = TextAlignment.Right;
        details.Children.Add(emailValue);
        details.Children.Add(CreateSeparator(114));

        details.Children.Add(CreateText(Texts.YourPlan, 16, FontWeight.Normal, new Thickness(4, 150, 220, 0)));
        var planValue = CreateText("-", 16, FontWeight.Bold, new Thickness(0, 150, 4, 0));
        planValue.TextAlignment = TextAlignment.Right;
        planValue.Height = 19;
        details.Children.Add(planValue);
        details.Children.Add(CreateSeparator(164));

        var accountButtons = new Grid
        {
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(2, 200, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        details.Children.Add(accountButtons);

        var manageAccount = new Button
        {
            Content = Texts.ManageAccount,
            VerticalAlignment = VerticalAlignment.Bottom,
            Width = 167,
            Height = 30,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        manageAccount.Classes.Add("accent");
        manageAccount.Click += OpenProfileSite;
        accountButtons.Children.Add(manageAccount);

        var logout = new Button
        {
            Content = Texts.Logout,
            VerticalAlignment = VerticalAlignment.Bottom,
            Width = 94,
            Height = 30,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        logout.Classes.Add("danger");
        logout.Click += LogOut;
        accountButtons.Children.Add(logout);

        // Vertical divider between account and usage
        var divider = new Border
        {
            BorderThickness = new Thickness(0, 0, 0, 1),
            Height = 8,
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(56, 50, 0, 0),
            RenderTransformOrigin = RelativePoint.Center,
            UseLayoutRounding = false,
            Width = 180,
            RenderTransform = new RotateTransform(90)
        };
        Grid.SetColumn(divider, 1);
        BindResource(divider, Border.BorderBrushProperty, "BorderBrush");
        profile.Children.Add(divider);

        // Usage
        var usage = new Grid
        {
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 50, 0, 0),
            MaxWidth = 120
        };
        Grid.SetColumn(usage, 1);
        profile.Children.Add(usage);

        var remaining = CreateText(Texts.RemainingRecognitions, 16, FontWeight.Normal);
        remaining.TextAlignment = TextAlignment.Center;
        remaining.HorizontalAlignment = HorizontalAlignment.Stretch;
        usage.Children.Add(remaining);

        var rings = new Grid
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 48, 0, 0),
            IsVisible = false
        };
        rings.Styles.Add(CreateFadeStyle("first", TimeSpan.FromSeconds(12),
            ("0%", 0), ("3%", 1), ("30%", 1), ("33%", 0), ("100%", 0)));
        rings.Styles.Add(CreateFadeStyle("second", TimeSpan.FromSeconds(12),
            ("0%", 0), ("33%", 0), ("36%", 1), ("63%", 1), ("66%", 0), ("100%", 0)));
        rings.Styles.Add(CreateFadeStyle("third", TimeSpan.FromSeconds(12),
            ("0%", 0), ("66%", 0), ("69%", 1), ("97%", 1), ("100%", 0)));
        rings.Styles.Add(CreateFadeStyle("firstOfTwo", TimeSpan.FromSeconds(8),
            ("0%", 0), ("5%", 1), ("45%", 1), ("50%", 0), ("100%", 0)));
        rings.Styles.Add(CreateFadeStyle("secondOfTwo", TimeSpan.FromSeconds(8),
            ("0%", 0), ("50%", 0), ("55%", 1), ("95%", 1), ("100%", 0)));
        rings.Children.Add(CreateUsagePanel(Texts.LiveHours));
        rings.Children.Add(CreateUsagePanel("-"));
        rings.Children.Add(CreateUsagePanel("-"));
        usage.Children.Add(rings);

        var expiration = new StackPanel
        {
            Orientation = Orientation.Vertical,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 140, 0, 0)
        };
        var expirationLabel = CreateText(Texts.Expiration, 16, FontWeight.Normal);
        expirationLabel.TextAlignment = TextAlignment.Center;
        expiration.Children.Add(expirationLabel);
        var expirationValue = CreateText("-", 16, FontWeight.Bold);
        expirationValue.FontStyle = FontStyle.Normal;
        expirationValue.TextAlignment = TextAlignment.Center;
        expiration.Children.Add(expirationValue);
        usage.Children.Add(expiration);

        // Separator above the plans
        var plansSeparator = new Border
        {
            BorderThickness = new Thickness(0, 0, 0, 1),
            VerticalAlignment = VerticalAlignment.Top,
            Height = 8,
            Margin = new Thickness(0, 248, 0, 0)
        };
        BindResource(plansSeparator, Border.BorderBrushProperty, "BorderBrush");
        Grid.SetColumn(plansSeparator, 1);
        layout.Children.Add(plansSeparator);

        // Plans
        var plans = new Grid
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 272, 0, 0)
        };
        Grid.SetColumn(plans, 1);
        layout.Children.Add(plans);

        var plansTitle = CreateText(Texts.Plans, 24, FontWeight.Bold, new Thickness(0, 0, 301, 0));
        plansTitle.TextAlignment = TextAlignment.Left;
        plans.Children.Add(plansTitle);

        var periods = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = -1,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 30, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Center
        };
        var monthly = CreatePeriodButton("Monthly", "accent", new CornerRadius(4, 0, 0, 4));
        monthly.Click += SwitchPlanPeriod;
        periods.Children.Add(monthly);
        var yearly = CreatePeriodButton("Yearly", "secondary", new CornerRadius(0, 4, 4, 0));
        yearly.Click += SwitchPlanPeriod;
        periods.Children.Add(yearly);
        plans.Children.Add(periods);

        var planLists = new Grid
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 60, 0, 0)
        };
        plans.Children.Add(planLists);

        var monthlyPlans = new ItemsControl
        {
            ItemsSource = Data.MonthlyPlans(),
            IsVisible = true,
            ItemsPanel = new FuncTemplate<Panel?>(CreateMonthlyPlansPanel),
            ItemTemplate = new FuncDataTemplate<MonthlyPlan>((plan, _) => CreateMonthlyPlanItem(plan))
        };
        ScrollViewer.SetVerticalScrollBarVisibility(monthlyPlans, ScrollBarVisibility.Disabled);
        ScrollViewer.SetHorizontalScrollBarVisibility(monthlyPlans, ScrollBarVisibility.Auto);
        planLists.Children.Add(monthlyPlans);

        var yearlyPlans = new ItemsControl
        {
            ItemsSource = Data.YearlyPlans(),
            IsVisible = false,
            ItemsPanel = new FuncTemplate<Panel?>(CreateYearlyPlansPanel),
            ItemTemplate = new FuncDataTemplate<YearlyPlan>((plan, _) => CreateYearlyPlanItem(plan))
        };
        ScrollViewer.SetVerticalScrollBarVisibility(yearlyPlans, ScrollBarVisibility.Disabled);
        ScrollViewer.SetHorizontalScrollBarVisibility(yearlyPlans, ScrollBarVisibility.Auto);
        planLists.Children.Add(yearlyPlans);
    }

    /// <summary>
    /// Creates a themed text block
    /// </summary>
    private static TextBlock CreateText(string text, double fontSize, FontWeight weight, Thickness margin = default)
    {
        // Top alignment with a margin lets a label and its value share one grid cell, placed only
        // by that margin.
        var block = new TextBlock
        {
            Text = text,
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = margin,
            FontSize = fontSize,
            FontWeight = weight
        };
        // Binding instead of assigning lets the colour change when the theme replaces the
        // resource.
        BindResource(block, TextBlock.ForegroundProperty, "TextForeground");
        return block;
    }

    /// <summary>
    /// Creates a row separator
    /// </summary>
    private static Border CreateSeparator(double top)
    {
        // Only the bottom edge is drawn, so the 8-pixel box shows as a line near its bottom; with
        // a top of 64 the line falls about 71 to 72 pixels down.
        var separator = new Border
        {
            BorderThickness = new Thickness(0, 0, 0, 1),
            Height = 8,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, top, 0, 0)
        };
        BindResource(separator, Border.CornerRadiusProperty, "ControlCornerRadius");
        BindResource(separator, Border.BorderBrushProperty, "BorderBrush");
        return separator;
    }

    /// <summary>
    /// Creates a usage ring with its caption
    /// </summary>
    private static StackPanel CreateUsagePanel(string caption)
    {
        // The ring starts empty, at 0 percent.
        var ring = new CircularProgressBar
        {
            StrokeThickness = 1.6,
            Percentage = 0,
            Height = 76,
            Width = 76,
            Radius = 9,
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        BindResource(ring, CircularProgressBar.StrokeProperty, "AccentBrush");

        var text = new TextBlock
        {
            Text = caption,
            TextWrapping = TextWrapping.Wrap,
            FontSize = 16,
            VerticalAlignment = VerticalAlignment.Center,
            TextAlignment = TextAlignment.Center
        };
        BindResource(text, TextBlock.ForegroundProperty, "TextForeground");

        // The panel starts fully transparent, so it shows only when a fade animation raises its
        // opacity.
        return new StackPanel
        {
            Opacity = 0,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            Orientation = Orientation.Vertical,
            Spacing = 1,
            Children =
            {
                new Grid
                {
                    // The inner grid centres the fixed 76-pixel ring above its caption.
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Children = { ring }
                },
                text
            }
        };
    }

    /// <summary>
    /// Creates a plan period switch button
    /// </summary>
    private static Button CreatePeriodButton(string content, string styleClass, CornerRadius corners)
    {
        var button = new Button
        {
            FontSize = 14,
            Content = content,
            Width = 104,
            Height = 30
        };
        button.Classes.Add(styleClass);
        // The selector reaches the ContentPresenter inside this button's template, so the rounding
        // applies to the drawn background; with -1 spacing the two buttons join with only their
        // outer corners rounded.
        var presenterStyle = new Style(x => x.OfType<Button>().Template().OfType<ContentPresenter>());
        presenterStyle.Setters.Add(new Setter(ContentPresenter.CornerRadiusProperty, corners));
        button.Styles.Add(presenterStyle);
        return button;
    }

    /// <summary>
    /// Creates an endless fade animation for the usage panels of a class
    /// </summary>
    private static Style CreateFadeStyle(string className, TimeSpan duration, params (string Cue, double Opacity)[] frames)
    {
        // Cues are fractions of the duration: in a 12-second cycle "33%" is 3.96 seconds, and the
        // cycle repeats without end.
        var animation = new Animation
        {
            Duration = duration,
            PlaybackDirection = PlaybackDirection.Normal,
            IterationCount = IterationCount.Infinite
        };
        foreach (var (cue, opacity) in frames)
        {
            // Invariant culture parses "3%" the same way under every user locale.
            var keyFrame = new KeyFrame { Cue = Cue.Parse(cue, CultureInfo.InvariantCulture) };
            keyFrame.Setters.Add(new Setter(Visual.OpacityProperty, opacity));
            animation.Children.Add(keyFrame);
        }

        // Only StackPanels that carry this class run the animation.
        var style = new Style(x => x.OfType<StackPanel>().Class(className));
        style.Animations.Add(animation);
        return style;
    }

    /// <summary>
    /// Binds a property to a dynamic resource
    /// </summary>
    private static void BindResource(StyledElement target, AvaloniaProperty property, string key)
    {
        // The observable resolves the key from the element's place in the tree and emits again
        // when the resource changes.
        target.Bind(property, target.GetResourceObservable(key));
    }
}
