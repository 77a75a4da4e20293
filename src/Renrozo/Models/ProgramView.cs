namespace Renrozo.Models
{
    /// <summary>
    /// A row of the sending page's music programmes (PM): status, date, start, end, venue, number
    /// and type, from the portal's programme.
    /// </summary>
    public partial class ProgramView
    {
        public ProgramView(Renrozo.Api.MusicProgram program)
        {
            Id = program.Id;
            Status = program.State;
            Date = program.Day;
            Start = TimeOf(program.DataOraInizio);
            End = TimeOf(program.DataOraFine);
            Venue = program.Name;
            Number = program.Numero;
            Kind = program.Kind;
        }

        public string Id { get; }
        public string Status { get; }
        public string Date { get; }
        public string Start { get; }
        public string End { get; }
        public string Venue { get; }
        public string Number { get; }
        public string Kind { get; }

        private static string TimeOf(string? dateTime) =>
            DateTime.TryParseExact(dateTime, Renrozo.Utils.AppConstants.DatabaseDateFormat, null, System.Globalization.DateTimeStyles.None, out var value) ? value.ToString("HH:mm") : string.Empty;
    }
}

namespace Models
{
    /// <summary>The music programmes still to fill in, as the sending page lists them.</summary>
    public static class OpenProgrammes
    {
        private static readonly System.Collections.ObjectModel.ObservableCollection<Renrozo.Models.ProgramView> programs = new();

        public static System.Collections.ObjectModel.ObservableCollection<Renrozo.Models.ProgramView> Items() => programs;
    }
}
