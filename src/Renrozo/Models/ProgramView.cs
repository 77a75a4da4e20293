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
            하 = program.State;
            날 = program.Day;
            시 = TimeOf(program.DataOraInizio);
            종 = TimeOf(program.DataOraFine);
            곳 = program.Name;
            프 = program.Numero;
            채 = program.Kind;
        }

        public string Id { get; }
        public string 하 { get; }
        public string 날 { get; }
        public string 시 { get; }
        public string 종 { get; }
        public string 곳 { get; }
        public string 프 { get; }
        public string 채 { get; }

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
