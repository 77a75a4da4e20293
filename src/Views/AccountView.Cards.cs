/*
 * Creates one plan card in code for each item of a templated list. It finds the AccountView root
 * through the service provider to attach the tap handler, binds the card's text properties to the
 * item, and returns the card.
 */
using System;
using Avalonia;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using ReactiveUI.Avalonia;

namespace Views
{
    public partial class AccountView : ReactiveUserControl<global::Pages.AccountViewModel>
    {
        private partial class PlanCardTemplate
        {
            /// <summary>
            /// Builds one product card for the templated list; the root control supplies the tap
            /// handler, so this factory must run inside an AccountView tree.
            /// </summary>
            public static object BuildPlanCard(IServiceProvider serviceProvider)
            {
                // Both casts are direct, so a missing provider or a root of another type throws
                // instead of giving null.
                var rootProvider = (IRootObjectProvider)serviceProvider.GetService(typeof(IRootObjectProvider));
                var root = (AccountView)rootProvider.RootObject;

                var item = new PlanCard();
                item.BeginInit();

                item.Cursor = new Cursor(StandardCursorType.Hand);
                item.VerticalAlignment = VerticalAlignment.Stretch;
                // With handledEventsToo false, taps already marked handled by controls inside the
                // card do not reach the handler.
                item.AddHandler(InputElement.TappedEvent, new EventHandler<TappedEventArgs>(root.PlanCard_Tapped), RoutingStrategies.Direct | RoutingStrategies.Bubble, false);

                // Bindings without a source resolve against the card's DataContext, which is the
                // list item.
                item.Bind(PlanCard.PrezzoTextProperty, new Binding("PrezzoText"));
                item.Bind(PlanCard.NomeTextProperty, new Binding("NomeText"));
                item.Bind(PlanCard.DescriptionsProperty, new Binding("Descriptions"));
                item.Margin = new Thickness(0, 16, 16, 16);
                item.Bind(PlanCard.QuantitaTextProperty, new Binding("QuantitaText"));
                // This value is assigned once rather than bound, so later changes to the item do
                // not update it.
                item.TipoQuantitaText = global::a.xt.똲뙳();
                item.Bind(PlanCard.DiscountDescriptionTextProperty, new Binding("DiscountDescriptionText"));
                item.Bind(PlanCard.OriginalPriceTextProperty, new Binding("OriginalPriceText"));
                // A fresh ScaleTransform has scale 1, so the card keeps its normal size.
                item.RenderTransform = new ScaleTransform();

                // EndInit closes the batch opened by BeginInit, so every property set above takes
                // effect together.
                item.EndInit();
                return item;
            }
        }
    }
}
