/*
 * Fills an account page with the user's name, email, plan label and usage counters, then loads
 * either the license plans or the subscriptions on plans. InizializzaPagina reads one form from
 * _accountController, awaits CaricaStorico, and turns used and maximum amounts into percentages
 * for progress rings. It hides the counters for users with no subscription or a local one. Plan
 * cards made by CreaSchedaPiano take their text from bindings on their data context.
 * RicaricaAccount clears the user cache and refreshes the user before rebuilding the page on the
 * UI thread.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using ReactiveUI.Avalonia;

namespace Renrozo;

public partial class AccountPagina : ReactiveUserControl<AccountVista>
{
    /// <summary>
    /// Each use of this static template builds a new horizontal StackPanel with 4-unit side
    /// margins, so no panel instance is shared between item controls.
    /// </summary>
    private static readonly FuncTemplate<Panel?> PannelloPianiLicenza = new FuncTemplate<Panel?>(() => new StackPanel
    {
        Orientation = Orientation.Horizontal,
        Margin = new Thickness(4, 0, 4, 0)
    });

    /// <summary>
    /// Same shape as the template above, kept as a separate field.
    /// </summary>
    private static readonly FuncTemplate<Panel?> PannelloAbbonamenti = new FuncTemplate<Panel?>(() => new StackPanel
    {
        Orientation = Orientation.Horizontal,
        Margin = new Thickness(4, 0, 4, 0)
    });

    /// <summary>
    /// Bindings resolve against the card's DataContext, so the items it shows need properties named
    /// Prezzo, Nome, Descrizioni, Quantita, DescrizioneSconto and PrezzoOriginale.
    /// </summary>
    private SchedaPiano CreaSchedaPiano()
    {
        SchedaPiano schedaPiano = new SchedaPiano
        {
            Cursor = new Cursor(StandardCursorType.Hand),
            VerticalAlignment = VerticalAlignment.Stretch
        };
        // Every card shares the one handler SchedaPiano_Tapped, which must tell cards apart by the
        // sender.
        schedaPiano.Tapped += SchedaPiano_Tapped;
        schedaPiano.Bind(SchedaPiano.PrezzoTextProperty, new Binding("Prezzo"));
        schedaPiano.Bind(SchedaPiano.NomeTextProperty, new Binding("Nome"));
        schedaPiano.Bind(SchedaPiano.DescriptionsProperty, new Binding("Descrizioni"));
        schedaPiano.Margin = new Thickness(0, 16, 16, 16);
        schedaPiano.Bind(SchedaPiano.QuantitaTextProperty, new Binding("Quantita"));
        // The quantity type is a fixed value set once, not bound, so it is the same on every card.
        schedaPiano.TipoQuantitaText = Utils.TipoQuantitaPiano;
        schedaPiano.Bind(SchedaPiano.DiscountDescriptionTextProperty, new Binding("DescrizioneSconto"));
        schedaPiano.Bind(SchedaPiano.OriginalPriceTextProperty, new Binding("PrezzoOriginale"));
        // A default ScaleTransform has scale 1, so the card draws unchanged until the transform's
        // values are altered.
        schedaPiano.RenderTransform = new ScaleTransform();
        return schedaPiano;
    }

    private async Task InizializzaPagina()
    {
        AccountUtente regForm = _accountController.getForm();
        // CaricaStorico is awaited before any field is filled, so the name, plan and counters
        // appear only after it finishes.
        await CaricaStorico();
        NomeUtenteText.Text = regForm.getNome();
        EmailUtenteText.Text = regForm.getEmail();
        // The three paid kinds share one label; any other value leaves PianoUtenteText as it was.
        switch (regForm.getTipoAbbonamento())
        {
            case AbbonamentoTipo.Nessuna:
                PianoUtenteText.Text = global::Renrozo.Resources.Resources.NoSubscriptions;
                break;
            case AbbonamentoTipo.ProvaGratuita:
                PianoUtenteText.Text = global::Renrozo.Resources.Resources.FreeTrial;
                break;
            case AbbonamentoTipo.AbbonamentoLive:
            case AbbonamentoTipo.AbbonamentoNoLive:
            case AbbonamentoTipo.AbbonamentoLocale:
                PianoUtenteText.Text = global::Renrozo.Resources.Resources.Subscription;
                break;
        }

        // Null strings and zero percentages are the defaults kept for any counter that cannot be
        // computed, giving an empty ring.
        string tempoRicUtente = null;
        string tempoRicPiano = null;
        double percTempoRic = 0.0;
        string minutiUtente = null;
        string minutiPiano = null;
        double percMinuti = 0.0;
        string canzoniUtente = null;
        string canzoniPiano = null;
        double percCanzoni = 0.0;
        bool isLive = _accountController.isLive();

        // Live time is read only for live users who are not on the local plan.
        if (isLive && regForm.getTipoAbbonamento() != AbbonamentoTipo.AbbonamentoLocale)
        {
            TimeSpan? liveTempoRicRegistered = _accountController.getLiveTempoRicRegistered();
            tempoRicUtente = liveTempoRicRegistered.HasValue ? Utility.GetTimeSpanStringOre(liveTempoRicRegistered.GetValueOrDefault()) : null;
            TimeSpan? tempoRicMassimo = _accountController.getTempoRicPiano();
            tempoRicPiano = tempoRicMassimo.HasValue ? Utility.GetTimeSpanStringOre(tempoRicMassimo.GetValueOrDefault()) : null;
            if (tempoRicUtente != null && tempoRicPiano != null)
            {
                // The percentage is computed by parsing the formatted strings back to double, so
                // it relies on GetTimeSpanStringOre giving text that double.Parse accepts in the
                // current culture. Example: 3 used hours of a 10-hour plan gives 100 * 3 / 10 =
                // 30. A zero maximum with nonzero usage gives infinity, which is reset to 0.
                percTempoRic = 100.0 * double.Parse(tempoRicUtente) / double.Parse(tempoRicPiano);
                if (double.IsNegativeInfinity(percTempoRic) || double.IsPositiveInfinity(percTempoRic))
                {
                    percTempoRic = 0.0;
                }
            }
        }

        // Minutes are compared only when both the used and maximum values exist and the plan is
        // not local; otherwise the used side shows the infinity symbol and the percentage stays 0.
        if (regForm.getTipoAbbonamento() != AbbonamentoTipo.AbbonamentoLocale
            && regForm.getMinutiSett().HasValue
            && regForm.getMaxMinutiSett().HasValue)
        {
            TimeSpan? minutiSett = regForm.getMinutiSett();
            minutiUtente = minutiSett.HasValue ? Utility.GetTimeSpanStringOre(minutiSett.GetValueOrDefault()) : null;
            TimeSpan? maxMinutiSett = regForm.getMaxMinutiSett();
            minutiPiano = maxMinutiSett.HasValue ? Utility.GetTimeSpanStringOre(maxMinutiSett.GetValueOrDefault()) : null;
            if (minutiUtente != null && minutiPiano != null)
            {
                percMinuti = 100.0 * double.Parse(minutiUtente) / double.Parse(minutiPiano);
                if (double.IsNegativeInfinity(percMinuti) || double.IsPositiveInfinity(percMinuti))
                {
                    percMinuti = 0.0;
                }
            }
        }
        else
        {
            minutiUtente = Utils.InfiniteSymbol;
        }

        if (regForm.getTipoAbbonamento() != AbbonamentoTipo.AbbonamentoLocale
            && regForm.getCanzoniSett().HasValue
            && regForm.getMaxCanzoniSett().HasValue)
        {
            // Song counts are formatted with ToString and parsed back. For example, 12 of 40 songs
            // gives 30.
            canzoniUtente = regForm.getCanzoniSett()?.ToString();
            canzoniPiano = regForm.getMaxCanzoniSett()?.ToString();
            if (canzoniUtente != null && canzoniPiano != null)
            {
                percCanzoni = 100.0 * double.Parse(canzoniUtente) / double.Parse(canzoniPiano);
                if (double.IsNegativeInfinity(percCanzoni) || double.IsPositiveInfinity(percCanzoni))
                {
                    percCanzoni = 0.0;
                }
            }
        }
        else
        {
            canzoniUtente = Utils.InfiniteSymbol;
        }

        AbbonamentoTipo tipoAbbonamento = regForm.getTipoAbbonamento();
        // For no subscription or a local plan, the counter areas are hidden, the profile spans
        // both columns, and the method returns after CaricaPianiLicenza, so
        // CaricaAbbonamentiSuPiani is not reached.
        if (tipoAbbonamento == AbbonamentoTipo.Nessuna || tipoAbbonamento == AbbonamentoTipo.AbbonamentoLocale)
        {
            RecognitionCountersGrid.IsVisible = false;
            SeparatoreVerticaleBorder.IsVisible = false;
            CountersGrid.IsVisible = false;
            Grid.SetColumnSpan(ProfileGrid, 2);
            await CaricaPianiLicenza();
            return;
        }

        // Visibility and span are set back explicitly because RicaricaAccount can run this method
        // again after an earlier run hid them.
        RecognitionCountersGrid.IsVisible = true;
        SeparatoreVerticaleBorder.IsVisible = true;
        CountersGrid.IsVisible = true;
        Grid.SetColumnSpan(ProfileGrid, 1);
        // canzoniUtente is the infinity symbol when either song count is missing.
        AbbonamentoSongsCounterProgressRing.InnerText = canzoniUtente;
        AbbonamentoSongsCounterProgressRing.Percentage = percCanzoni;
        AbbonamentoSongsCounterLabel.Text = global::Renrozo.Resources.Resources.Songs.ToLower();
        // The inner text is chosen by size. Any whole hours or days use the hours format,
        // otherwise whole minutes use the minutes format, otherwise seconds. So 1 day 0 hours
        // shows hours, 45 minutes shows minutes, and 30 seconds shows seconds. An exact zero shows
        // the infinity symbol under the seconds label.
        AbbonamentoHoursCounterProgressRing.Percentage = percMinuti;
        TimeSpan? minutiSett2 = regForm.getMinutiSett();
        if (minutiSett2.HasValue)
        {
            if (minutiSett2.Value.Hours > 0 || minutiSett2.Value.Days > 0)
            {
                AbbonamentoHoursCounterProgressRing.InnerText = Utility.GetTimeSpanStringOre(minutiSett2.Value);
                AbbonamentoHoursCounterLabel.Text = global::Renrozo.Resources.Resources.Hours.ToLower();
            }
            else if (minutiSett2.Value.Minutes > 0)
            {
                AbbonamentoHoursCounterProgressRing.InnerText = Utility.GetTimeSpanStringMinuti(minutiSett2.Value);
                AbbonamentoHoursCounterLabel.Text = global::Renrozo.Resources.Resources.Minutes.ToLower();
            }
            else
            {
                if (minutiSett2.Value == TimeSpan.Zero)
                {
                    AbbonamentoHoursCounterProgressRing.InnerText = Utils.InfiniteSymbol;
                }
                else
                {
                    AbbonamentoHoursCounterProgressRing.InnerText = Utility.GetTimeSpanStringSecondi(minutiSett2.Value);
                }
                AbbonamentoHoursCounterLabel.Text = global::Renrozo.Resources.Resources.Seconds.ToLower();
            }
        }
        else
        {
            AbbonamentoHoursCounterProgressRing.InnerText = Utils.InfiniteSymbol;
        }

        // Live counters are updated only for live users. A local plan has already returned above,
        // so percTempoRic here comes from the live branch or stays 0.
        if (isLive)
        {
            AbbonamentoLiveHoursCounterProgressRing.Percentage = percTempoRic;
            TimeSpan? liveTempoRicRegistered2 = _accountController.getLiveTempoRicRegistered();
            if (liveTempoRicRegistered2.HasValue)
            {
                if (liveTempoRicRegistered2.Value.Hours > 0 || liveTempoRicRegistered2.Value.Days > 0)
                {
                    AbbonamentoLiveHoursCounterProgressRing.InnerText = Utility.GetTimeSpanStringOre(liveTempoRicRegistered2.Value);
                    AbbonamentoLiveHoursCounterLabel.Text = global::Renrozo.Resources.Resources.LiveHours.ToLower();
                }
                else if (liveTempoRicRegistered2.Value.Minutes > 0)
                {
                    AbbonamentoLiveHoursCounterProgressRing.InnerText = Utility.GetTimeSpanStringMinuti(liveTempoRicRegistered2.Value);
                    AbbonamentoLiveHoursCounterLabel.Text = global::Renrozo.Resources.Resources.LIveMinutes.ToLower();
                }
                else
                {
                    if (liveTempoRicRegistered2.Value == TimeSpan.Zero)
                    {
                        AbbonamentoLiveHoursCounterProgressRing.InnerText = Utils.InfiniteSymbol;
                    }
                    else
                    {
                        AbbonamentoLiveHoursCounterProgressRing.InnerText = Utility.GetTimeSpanStringSecondi(liveTempoRicRegistered2.Value);
                    }
                    AbbonamentoLiveHoursCounterLabel.Text = global::Renrozo.Resources.Resources.LiveSeconds.ToLower();
                }
            }
            else
            {
                AbbonamentoLiveHoursCounterProgressRing.InnerText = Utils.InfiniteSymbol;
            }
        }

        // Subscriptions on plans load last, and only for users with a non-local subscription.
        await CaricaAbbonamentiSuPiani();
    }

    /// <summary>
    /// async void means no caller can await or catch what Inizializza throws. InvokeAsync runs it
    /// on the UI thread whichever thread calls this.
    /// </summary>
    private async void InizializzaSuThreadUI()
    {
        await Dispatcher.UIThread.InvokeAsync(Inizializza);
    }

    /// <summary>
    /// The cache is cleared before AggiornaUtente so the refresh does not reuse stored user data.
    /// The page is then rebuilt through the UI dispatcher because InizializzaPagina sets control
    /// properties. Any exception in these steps is caught and dropped, so the caller sees no error
    /// and the page keeps whatever was last drawn.
    /// </summary>
    private async void RicaricaAccount()
    {
        try
        {
            ComUtente.SvuotaCache();
            await ComUtente.AggiornaUtente();
            await Dispatcher.UIThread.InvokeAsync(new Func<Task>(InizializzaPagina));
        }
        catch
        {
        }
    }
}
