/*
 * Reads delimited text files whose header row names the columns: ReadHeaderFields returns only
 * that header row, while EnumerateCsvFile streams one TrackData per data row. Both pick the
 * delimiter the same way, a semicolon when the extension ends with StaticValues.csvFileExtension
 * and a comma otherwise. Columns are found by their exact header text, and their fields pass
 * through TrackTitleHelper before a track is yielded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.VisualBasic.FileIO;
using static Renrozo.Desktop.TrackTitleHelper;

namespace Renrozo.Desktop
{
    public class CsvFileReader
    {
        public static List<string> ReadHeaderFields(string filepath)
        {
            // Any failure, such as a missing file, gives an empty list, while an empty file gives
            // null, since ReadFields returns null at end of data.
            try
            {
                using TextFieldParser reader = new(filepath);
                reader.TextFieldType = FieldType.Delimited;
                string delimiter = Path.GetExtension(filepath).EndsWith(StaticValues.csvFileExtension, StringComparison.InvariantCultureIgnoreCase) ? ";" : ",";
                reader.SetDelimiters(delimiter);
                string[] header = reader.ReadFields();
                return header?.ToList();
            }
            catch
            {
                return [];
            }
        }

        /// <summary>
        /// As an async iterator, nothing runs until the first MoveNextAsync, not even opening the
        /// file, so a missing file throws there. The parser is disposed when the enumeration ends
        /// or its enumerator is disposed.
        /// </summary>
        public static async IAsyncEnumerable<TrackData> EnumerateCsvFile(string filepath, string artisttagname, string title2tagname, string combinedtitelname, string alternatetitelname)
        {
            using TextFieldParser reader = new(filepath);
            reader.TextFieldType = FieldType.Delimited;
            string delimiter = Path.GetExtension(filepath).EndsWith(StaticValues.csvFileExtension, StringComparison.InvariantCultureIgnoreCase) ? ";" : ",";
            reader.SetDelimiters(delimiter);
            string[] header = reader.ReadFields();
            List<string> list = header?.ToList();
            if (list is null || !list.Any())
            {
                yield break;
            }

            // Names are matched ordinal and case-sensitive. A name not found gives -1, and that
            // field stays empty for every row.
            int artistindex = list.FindIndex(t => string.Equals(t, artisttagname));
            int title2index = list.FindIndex(t => string.Equals(t, title2tagname));
            int combinedindex = list.FindIndex(t => string.Equals(t, combinedtitelname));
            int alternateindex = list.FindIndex(t => string.Equals(t, alternatetitelname));

            string filename = Path.GetFileName(filepath);
            while (!reader.EndOfData)
            {
                string[] values = null;
                try
                {
                    // ReadFields splits at the delimiter, so quoted fields that contain the
                    // delimiter are kept together.
                    values = reader.ReadFields();
                }
                catch
                {
                    // A malformed row is skipped rather than ending the enumeration.
                    continue;
                }

                // A row too short to hold any column that was found is dropped whole, so the
                // indexing below stays in range; with columns at 0 and 3, a row of three fields is
                // skipped.
                if (values is null || (artistindex >= 0 && values.Length <= artistindex) || (title2index >= 0 && values.Length <= title2index) || (combinedindex >= 0 && values.Length <= combinedindex) || (alternateindex >= 0 && values.Length <= alternateindex))
                {
                    continue;
                }

                // Without the artist column the title stays empty, as the other columns do.
                string title = artistindex >= 0 ? UpperFirst(values[artistindex].Replace("（", "(")) : string.Empty;
                string subtitle = string.Empty;
                string combinedtitle = string.Empty;
                string pathname = string.Empty;

                if (title2index >= 0)
                {
                    subtitle = CleanTitlePart(values[title2index].Replace("（", "("));
                }

                if (combinedindex >= 0)
                {
                    combinedtitle = ExtractTitleFromCombinedData(UpperFirst(values[combinedindex].Replace("（", "(")));
                }

                if (alternateindex >= 0)
                {
                    // Only the file name part of the path column is kept. When it is empty, the
                    // track falls back to the CSV file's own name.
                    pathname = Path.GetFileName(values[alternateindex].Replace("（", "(")).Trim();
                }

                yield return new TrackData(title, subtitle, combinedtitle, string.IsNullOrEmpty(pathname) ? filename : pathname, TrackApplicationData.TrackFile);

                // Waits 50 ms after each yielded track before reading the next row.
                await Task.Delay(50);
            }
        }
    }
}
