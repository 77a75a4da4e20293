/*
 * A user control that shows one album entry: name, quantity, price, descriptions, a discount text
 * and an original price, each held in an Avalonia styled property that markup or bindings can set.
 * The constructor builds the XAML tree and then shifts some margins and spacing on macOS. Once
 * initialization finishes, OnInitialized shows the original-price grid only when an original price
 * is set and differs from the current price. It shows the discount grid only when a discount text
 * is present. These are the only places in this code that set either grid's visibility.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Renrozo.Avalonia.Lib;
using Renrozo.Entities;
using Renrozo.Resources;
using System;
using System.Collections.Generic;

namespace Renrozo.Avalonia.UI.Controllers.LibraryElements;

public partial class LibraryAlbumView : UserControl
{
    /// <summary>
    /// Each static field registers one property owned by LibraryAlbumView, and the wrappers below
    /// read and write through GetValue and SetValue, so values from markup or bindings are stored
    /// here.
    /// </summary>
    public static readonly StyledProperty<string>
        QuantitaTextProperty = AvaloniaProperty.Register<LibraryAlbumView, string>(
            nameof(QuantitaText));

    public static readonly StyledProperty<string>
        TipoQuantitaTextProperty = AvaloniaProperty.Register<LibraryAlbumView, string>(
            nameof(TipoQuantitaText));

    public static readonly StyledProperty<string>
        PrezzoTextProperty = AvaloniaProperty.Register<LibraryAlbumView, string>(
            nameof(PrezzoText));

    public static readonly StyledProperty<string>
        NomeTextProperty = AvaloniaProperty.Register<LibraryAlbumView, string>(
            nameof(NomeText));

    public static readonly StyledProperty<List<Description>>
        DescriptionsProperty = AvaloniaProperty.Register<LibraryAlbumView, List<Description>>(
            nameof(Descriptions));

    public static readonly StyledProperty<string>
        DiscountDescriptionTextProperty = AvaloniaProperty.Register<LibraryAlbumView, string>(
            nameof(DiscountDescriptionText));

    public static readonly StyledProperty<string>
        OriginalPriceTextProperty = AvaloniaProperty.Register<LibraryAlbumView, string>(
            nameof(OriginalPriceText));

    public string QuantitaText
    {
        get => GetValue(QuantitaTextProperty);
        set => SetValue(QuantitaTextProperty, value);
    }

    public string TipoQuantitaText
    {
        get => GetValue(TipoQuantitaTextProperty);
        set => SetValue(TipoQuantitaTextProperty, value);
    }

    public string PrezzoText
    {
        get => GetValue(PrezzoTextProperty);
        set => SetValue(PrezzoTextProperty, value);
    }

    public string NomeText
    {
        get => GetValue(NomeTextProperty);
        set => SetValue(NomeTextProperty, value);
    }

    public List<Description> Descriptions
    {
        get => GetValue(DescriptionsProperty);
        set => SetValue(DescriptionsProperty, value);
    }

    public string DiscountDescriptionText
    {
        get => GetValue(DiscountDescriptionTextProperty);
        set => SetValue(DiscountDescriptionTextProperty, value);
    }

    public string OriginalPriceText
    {
        get => GetValue(OriginalPriceTextProperty);
        set => SetValue(OriginalPriceTextProperty, value);
    }

    public LibraryAlbumView()
    {
        InitializeComponent();
        // The changes are applied relative to the markup values with += and -=, so they add to
        // them; for example, a bottom margin of 6 on EuroTextBlock becomes 4.
        if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX))
        {
            EuroTextBlock.Margin -= new Thickness(0, 0, 0, 2);
            MeseTextBlock.Margin -= new Thickness(0, 0, 0, 2);
            QuantityTextBlock.Margin += new Thickness(0, 4, 0, 0);
            PrezziStackPanel.Spacing += 4;
            DiscountDescriptionTextBlock.Margin += new Thickness(0, 4, 0, 0);
            PrezzoStackPanel.Margin += new Thickness(0, 8, 0, 0);
        }
    }

    /// <summary>
    /// Puts a marker character before the original price, so "12,99" is shown as "‣ 12,99".
    /// </summary>
    private void UpdateOriginalPriceTextBlock()
    {
        PrezzoOriginaleGrid.IsVisible = true;
        PrezzoOriginaleTextBlock.Text = "‣ " + OriginalPriceText;
    }

    private void UpdateDiscountDescriptionGrid()
    {
        DiscountDescriptionGrid.IsVisible = true;
    }

    /// <summary>
    /// Nothing here reacts to later property changes, so values set after initialization do not
    /// show or hide the grids.
    /// </summary>
    protected override async void OnInitialized()
    {
        // The comparison ignores case under the invariant culture. PrezzoText "9,99" with
        // OriginalPriceText "12,99" shows the grid, equal values leave it untouched, and a null or
        // empty original price skips the check entirely.
        if (!string.IsNullOrEmpty(OriginalPriceText) && String.Equals(PrezzoText, OriginalPriceText, StringComparison.InvariantCultureIgnoreCase) == false)
            await Dispatcher.UIThread.InvokeAsync(UpdateOriginalPriceTextBlock);

        if (!string.IsNullOrEmpty(DiscountDescriptionText))
            await Dispatcher.UIThread.InvokeAsync(UpdateDiscountDescriptionGrid);

        base.OnInitialized();
    }
}
