namespace Renrozo.Desktop
{
    /// <summary>
    /// Where a track read from a playlist comes from.
    /// </summary>
    public enum TrackApplicationData
    {
        TrackFile,
    }

    /// <summary>
    /// A track read from a CSV playlist: its title, artist and composers, and the file it names.
    /// </summary>
    public class TrackData : global::Models.TrackInfo
    {
        public TrackData(string title, string artist, string composers, string file, TrackApplicationData source)
            : base(title, artist, composers)
        {
            FileName = file;
            Source = source;
            SongInsertType = SongInsertType.File;
        }

        public TrackApplicationData Source { get; }
    }

    /// <summary>
    /// The cleaning of the text of a playlist's cells.
    /// </summary>
    public static class TrackTitleHelper
    {
        public static string UpperFirst(string text) =>
            string.IsNullOrWhiteSpace(text) ? string.Empty : char.ToUpper(text.Trim()[0]) + text.Trim()[1..];

        /// <summary>The text without surrounding quotes and with single spaces.</summary>
        public static string CleanTitlePart(string text) =>
            string.Join(' ', (text ?? string.Empty).Trim().Trim('"').Split(' ', StringSplitOptions.RemoveEmptyEntries));

        /// <summary>A cell that may hold several values: its text, cleaned.</summary>
        public static string ExtractTitleFromCombinedData(string text) => CleanTitlePart(text);
    }
}
