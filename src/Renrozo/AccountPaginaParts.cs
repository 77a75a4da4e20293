// The rest of Renrozo.AccountPagina (AccountPagina.axaml.cs): the account page under its Italian
// name, over the account controller (ComUtente, an AccountController) and the signed-in profile; its plan cards
// are the program's (SchedaPiano = PlanCard).
global using AccountVista = Pages.AccountViewModel;
global using SchedaPiano = Views.PlanCard;
global using AbbonamentoTipo = Renrozo.TipoAbbonamento;
using System.Collections.ObjectModel;
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;

namespace Renrozo
{
    /// <summary>The profile as the Italian account page reads it: name, plan and what is left of it.</summary>
    public class AccountUtente
    {
        private static global::Models.FixSettings Session => new();

        public string getNome() => (global::Models.FixSettings.Field("name") + " " + global::Models.FixSettings.Field("surname")).Trim();
        public string getEmail() => global::Models.FixSettings.Field("email");

        /// <summary>Plus and Advanced plans listen live, as a live subscription.</summary>
        public AbbonamentoTipo getTipoAbbonamento() => global::Models.UserSettings.Profile()?.SubscriptionType switch
        {
            null or SubscriptionType.None => AbbonamentoTipo.Nessuna,
            SubscriptionType.Plus or SubscriptionType.Advanced => AbbonamentoTipo.AbbonamentoLive,
            var type => (AbbonamentoTipo)(int)type,
        };

        /// <summary>The recognition time left, and the time the plan began with (one snippet per recognition).</summary>
        public TimeSpan? getMinutiSett() => Session.RecognitionsLeft() is { } left ? TimeSpan.FromSeconds(left * SnippetSeconds) : null;
        public TimeSpan? getMaxMinutiSett() => Session.RecognitionsAtStart() is { } initial ? TimeSpan.FromSeconds(initial * SnippetSeconds) : null;
        public int? getCanzoniSett() => Session.RecognitionsLeft();
        public int? getMaxCanzoniSett() => Session.RecognitionsAtStart();

        private const int SnippetSeconds = global::Views.ControllerBase.SnippetSeconds;
    }

    /// <summary>The account controller under the Italian page's name.</summary>
    public class ComUtente : Pages.AccountController
    {
        private static AccountUtente? form;

        public AccountUtente getForm() => form ??= new AccountUtente();

        public static void SvuotaCache() => form = null;

        public static Task AggiornaUtente() => RefreshProfileAsync();

        public bool isLive() => IsLivePlan();

        public TimeSpan? getLiveTempoRicRegistered() => getForm().getMinutiSett();

        public TimeSpan? getTempoRicPiano() => getForm().getMaxMinutiSett();
    }

    /// <summary>Durations as the counters show them: whole hours, minutes or seconds.</summary>
    public static class Utility
    {
        public static string GetTimeSpanStringOre(TimeSpan time) => ((int)time.TotalHours).ToString(CultureInfo.CurrentCulture);
        public static string GetTimeSpanStringMinuti(TimeSpan time) => ((int)time.TotalMinutes).ToString(CultureInfo.CurrentCulture);
        public static string GetTimeSpanStringSecondi(TimeSpan time) => ((int)time.TotalSeconds).ToString(CultureInfo.CurrentCulture);
    }

    /// <summary>A plan card's values under the names the Italian page binds.</summary>
    public record PianoScheda(global::Models.PlanCardInfo Card)
    {
        public string Prezzo => Card.PrezzoText;
        public string Nome => Card.NomeText;
        public List<Entities.Description> Descrizioni => Card.Descriptions;
        public string Quantita => Card.QuantitaText;
        public string DescrizioneSconto => Card.DiscountDescriptionText;
        public string PrezzoOriginale => Card.OriginalPriceText;
    }

    public partial class AccountPagina
    {
        private readonly ComUtente _accountController = new();
        private readonly ObservableCollection<PianoScheda> piani = new();

        private static class Utils
        {
            public const string InfiniteSymbol = "∞";
            /// <summary>The unit of a card's quantity: a token, like the account page's (a.xt).</summary>
            public static string TipoQuantitaPiano => a.xt.똲뙳();
        }

        public AccountPagina()
        {
            InitializeComponent();
            PianiItemsControl.ItemsSource = piani;
            PianiItemsControl.ItemTemplate = new FuncDataTemplate<PianoScheda>((_, _) => CreaSchedaPiano());
            AttachedToVisualTree += (_, _) => RicaricaAccount();
        }

        private void Inizializza() => _ = InizializzaPagina();

        /// <summary>When the plan ends.</summary>
        private Task CaricaStorico()
        {
            ScadenzaText.Text = new global::Models.FixSettings().PlanEnd()?.ToString("d", CultureInfo.CurrentCulture) ?? string.Empty;
            return Task.CompletedTask;
        }

        /// <summary>No plan yet: every plan on offer.</summary>
        private Task CaricaPianiLicenza() => CaricaPiani(PannelloPianiLicenza, _ => true);

        /// <summary>A subscriber: the live plans.</summary>
        private Task CaricaAbbonamentiSuPiani() => CaricaPiani(PannelloAbbonamenti, plan => plan.SubscriptionType == SubscriptionType.AbbonamentoLive);

        private async Task CaricaPiani(ITemplate<Panel?> panel, Func<Renrozo.Models.Api.Plan, bool> which)
        {
            PianiItemsControl.ItemsPanel = panel;
            var plans = await Pages.AccountController.PlansAsync();
            piani.Clear();
            foreach (var plan in plans.Where(which))
                piani.Add(new PianoScheda(Pages.AccountController.Card(plan)));
        }

        /// <summary>A card was tapped: its checkout opens.</summary>
        private void SchedaPiano_Tapped(object? sender, TappedEventArgs e)
        {
            if (sender is SchedaPiano { DataContext: PianoScheda piano })
                _accountController.OpenCheckout(piano.Card);
        }
    }
}
