/*
 * Avalonia user control that shows one ASIO channel selection as a direction label and a channel
 * label, each held in a styled property. The constructor that takes a selection sets both
 * properties from it, then joins them into one string that is stored next to the source selection.
 * The parameterless constructor does not call InitializeComponent, so nothing is set.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using System;
using Renrozo.Audio;

namespace Renrozo.Controls;

public partial class AsioChannelItem : UserControl
{
    public static readonly StyledProperty<string> TypeProperty =
        AvaloniaProperty.Register<AsioChannelItem, string>(a.xt.뙝똷());

    public static readonly StyledProperty<string> ChannelsProperty =
        AvaloniaProperty.Register<AsioChannelItem, string>(a.xt.뙝똬());

    public AsioChannelSelection SourceAsioChannels { get; private set; }
    public string SourceAsioChannelsString { get; private set; }

    public AsioChannelItem()
    {
    }

    public AsioChannelItem(AsioChannelSelection data)
    {
        InitializeComponent();
        // Binding to a resource observable lets the text colour follow later changes to that
        // resource.
        TipoText.Bind(TextBlock.ForegroundProperty, TipoText.GetResourceObservable(a.xt.똜똨()));
        CanaliText.Bind(TextBlock.ForegroundProperty, CanaliText.GetResourceObservable(a.xt.똜똨()));
        SourceAsioChannels = data;
        if (data.IsInput())
        {
            Type = a.xt.뙝뙤();
        }
        else
        {
            Type = a.xt.뙝똽();
        }
        // A second channel of -1 means a single channel, so only the first number is shown. For
        // example, 3 and 4 give "3", then a separator, then "4".
        if(data.SecondChannel() != -1)
        {
            Channels = data.FirstChannel().ToString() + a.xt.똇() + data.SecondChannel().ToString();
        }
        else
        {
            Channels = data.FirstChannel().ToString();
        }
        // This must run after Type and Channels are assigned, because it reads both.
        SourceAsioChannelsString = Type + a.xt.똄() + Channels;
    }

    public string Type
    {
        get => GetValue(TypeProperty);
        set => SetValue(TypeProperty, value);
    }

    public string Channels
    {
        get => GetValue(ChannelsProperty);
        set => SetValue(ChannelsProperty, value);
    }
}
