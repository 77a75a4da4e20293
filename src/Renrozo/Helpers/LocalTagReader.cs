/*
 * Reads title, artist and composer text from an audio file's tags through BassTags and turns it
 * into short, title-cased names. GetTitle and GetArtist can fall back to splitting the file name
 * at hyphens, then clean the text with CleanTitle. GetArtist also maps known names through
 * Collections and keeps only the first comma-separated artist. GetComposer runs CleanTitle and
 * then CleanArtistMetadata, which drops every word that IsEthnicString rejects. CleanAlbumTitle
 * and ParseReleaseYear are separate helpers for path-like album names and date strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Un4seen.Bass.AddOn.Tags;

namespace Renrozo.Helpers;
public class LocalTagReader
{
	public static string GetTitle(string filePathName, bool useFilename = false)
	{
		string Title = null;
		TAG_INFO tags = null;
		// A null tag result returns null, while a readable file with no usable title returns an
		// empty string, so callers can tell the two cases apart.
		tags = BassTags.BASS_TAG_GetFromFile(filePathName);
		if (tags is null)
		{
			return null;
		}

		if (!string.IsNullOrEmpty(tags.title))
		{
			Title = tags.title;
		}

		// Nothing found - use filename
		if (string.IsNullOrEmpty(Title) && useFilename)
		{
			// For "Artist - Song.mp3" the split gives ["Artist ", " Song"] and keeps " Song".
			// Without a hyphen, ElementAtOrDefault yields null and the whole name stays. Only a
			// lowercase ".mp3" is removed.
			Title = System.IO.Path.GetFileName(filePathName).Replace(".mp3", "");
			Title = Title.Split("-").ElementAtOrDefault(1) ?? Title; // artist - title
		}

		if (Title is null) return ""; 
		return CleanTitle(Title);
	}
	public static string GetArtist(string filePathName, bool useFilename = false)
	{
		string artist = null;
		TAG_INFO tags = null;
		tags = BassTags.BASS_TAG_GetFromFile(filePathName);
		if (tags is null)
		{
			return null;
		}

		// Falls back to the album artist when the track artist is empty.
		artist = string.IsNullOrEmpty(tags.artist) ? tags.albumartist : tags.artist;

		// Nothing found - use filename
		if (string.IsNullOrEmpty(artist) && useFilename)
		{
			// Keeps the text before the first hyphen, or the whole name when there is none.
			artist = System.IO.Path.GetFileName(filePathName).Replace(".mp3", "").Split("-").First();
		}

		// A still-null artist comes back as an empty string, because CleanTitle returns empty for
		// null.
		return CleanArtist(artist);
	}
	public static string GetComposer(string filePathName)
	{
		string artist = null;
		TAG_INFO tags = null;
		tags = BassTags.BASS_TAG_GetFromFile(filePathName);
		if (tags is null)
		{
			return null;
		}

		// Composer wins over lyricist. If neither is set, the method returns an empty string.
		if (!string.IsNullOrEmpty(tags.composer))
		{
			artist = tags.composer;
		}
		else if (!string.IsNullOrEmpty(tags.lyricist))
		{
			artist = tags.lyricist;
		}

		if (artist is not null)
		{
			// CleanTitle runs first, so the metadata filter sees text already stripped of brackets
			// and title-cased.
			artist = CleanTitle(artist);
			artist = CleanArtistMetadata(artist);
			return artist;
		}

		return string.Empty;
	}

	public static string CleanTitle(string title)
	{
		if (string.IsNullOrEmpty(title))
			return string.Empty;
		if (!title.IsValidUnicode())
			title = title.CleanUnicode();
		// NUL and U+FFFF characters become spaces before any word removal.
		if (title.Contains(((char)0).ToString()))
			title = title.Replace(((char)0).ToString(), " ");
		if (title.Contains(((char)65535).ToString()))
			title = title.Replace(((char)65535).ToString(), " ");
		// These removals are plain, case-sensitive substring replaces applied in order. Longer
		// forms such as "feat." go before "feat" and "ft". Bare forms also strike letters inside
		// words, so "Soft" becomes "So".
		if (title.Contains(".mp3"))
			title = title.Replace(".mp3", "");
		if (title.Contains(".wav"))
			title = title.Replace(".wav", "");
		if (title.Contains("Feat."))
			title = title.Replace("Feat.", "");
		if (title.Contains("feat."))
			title = title.Replace("feat.", "");
		if (title.Contains("feat"))
			title = title.Replace("feat", "");
		if (title.Contains("ft."))
			title = title.Replace("ft.", "");
		if (title.Contains("FT."))
			title = title.Replace("FT.", "");
		if (title.Contains("Ft."))
			title = title.Replace("Ft.", "");
		if (title.Contains("ft"))
			title = title.Replace("ft", "");
		if (title.Contains("ver."))
			title = title.Replace("ver.", "");
		if (title.Contains("version"))
			title = title.Replace("version", "");
		if (title.Contains("ver "))
			title = title.Replace("ver ", "");
		if (title.Contains("VERSION."))
			title = title.Replace("VERSION.", "");
		if (title.Contains("VERSION"))
			title = title.Replace("VERSION", "");
		if (title.Contains("Version"))
			title = title.Replace("Version", "");
		if (title.Contains("Ver."))
			title = title.Replace("Ver.", "");
		if (title.Contains("VER."))
			title = title.Replace("VER.", "");
		if (title.Contains("Ver"))
			title = title.Replace("Ver", "");
		if (title.Contains("VER"))
			title = title.Replace("VER", "");
		if (title.Contains("Dub Mix"))
			title = title.Replace("Dub Mix", "");
		if (title.Contains("dub mix"))
			title = title.Replace("dub mix", "");
		if (title.Contains("DUB"))
			title = title.Replace("DUB", "");
		if (title.Contains("Dub"))
			title = title.Replace("Dub", "");
		if (title.Contains("dub"))
			title = title.Replace("dub", "");
		if (title.Contains("original version"))
			title = title.Replace("original version", " ");


		// Each pass removes the first "(" through the first ")" after it and trims. "Song (Radio
		// Edit) (Live)" ends as "Song". The loop stops once an "(" has no closing ")" after it.
		while (title.Contains("("))
		{
			if (title.IndexOf(")", title.IndexOf("(", StringComparison.InvariantCultureIgnoreCase), StringComparison.InvariantCultureIgnoreCase) < 0)
				break;
			int InStartIndex = title.IndexOf("(", StringComparison.InvariantCultureIgnoreCase);
			int InEndIndex = (title.IndexOf(")", InStartIndex, StringComparison.InvariantCultureIgnoreCase) - InStartIndex) + 1;
			title = title.Remove(InStartIndex, InEndIndex);
			title = title.Trim();
		}
		while (title.Contains("["))
		{
			if (title.IndexOf("]", title.IndexOf("[", StringComparison.InvariantCultureIgnoreCase), StringComparison.InvariantCultureIgnoreCase) < 0)
				break;
			int InStartIndex = title.IndexOf("[", StringComparison.InvariantCultureIgnoreCase);
			int InEndIndex = (title.IndexOf("]", InStartIndex, StringComparison.InvariantCultureIgnoreCase) - InStartIndex) + 1;
			title = title.Remove(InStartIndex, InEndIndex);
			title = title.Trim();
		}
		while (title.Contains("{"))
		{
			if (title.IndexOf("}", title.IndexOf("{", StringComparison.InvariantCultureIgnoreCase), StringComparison.InvariantCultureIgnoreCase) < 0)
				break;
			int InStartIndex = title.IndexOf("{", StringComparison.InvariantCultureIgnoreCase);
			int InEndIndex = (title.IndexOf("}", InStartIndex, StringComparison.InvariantCultureIgnoreCase) - InStartIndex) + 1;
			title = title.Remove(InStartIndex, InEndIndex);
			title = title.Trim();
		}

		// remove square brackets
		if (title.Contains("[", StringComparison.InvariantCultureIgnoreCase))
		{
			title = title.Remove(title.IndexOf("[", StringComparison.InvariantCultureIgnoreCase));
			title = title.Trim();
		}
		if (title.Contains("{", StringComparison.InvariantCultureIgnoreCase))
		{
			title = title.Remove(title.IndexOf("{", StringComparison.InvariantCultureIgnoreCase));
			title = title.Trim();
		}
		// remove anything after 'Original Mix'
		if (title.Contains("Original Mix", StringComparison.InvariantCultureIgnoreCase))
		{
			// Everything from "Original Mix" onward is dropped, matched in any case.
			int InStartIndex = title.IndexOf("Original Mix", StringComparison.InvariantCultureIgnoreCase);
			title = title.Remove(InStartIndex);
			title = title.Trim();
		}

		// Turns each run of spaces the removals above left into a single space and then trims, until
		// no two spaces stand together. "A  B C" ends as "A B C".
		while (title.Contains("  "))
		{
			int InStartIndex;
			if (title.IndexOf("  ", StringComparison.InvariantCultureIgnoreCase) == 0)
				InStartIndex = 0;
			else
				InStartIndex = title.IndexOf("  ", StringComparison.InvariantCultureIgnoreCase);
			int InEndIndex;
			try
			{
				// Because a pair of spaces was just found, the next space is always at
				// InStartIndex + 1, so Expression is exactly two spaces.
				InEndIndex = title.IndexOf(" ", InStartIndex + 1, StringComparison.InvariantCultureIgnoreCase);
				string Expression = title.Substring(InStartIndex, (InEndIndex - InStartIndex) + 1);
				title = title.Replace(Expression, " ").Trim();
			}
			catch
			{
				break;
			}
		}

		// Hyphens turn into spaces only after the space collapse, so the spaces they add are kept.
		if (title.Contains("-"))
		{
			title = title.Replace("-", " ");
		}
		if (title.Contains("'"))
		{
			title = title.Replace("'", "");
		}

		TextInfo myTI = CultureInfo.CurrentCulture.TextInfo;
		// Lowercasing first lets ToTitleCase recase all-caps words, so "SONG NAME" gives "Song
		// Name". The result follows the current culture's casing rules.
		title = myTI.ToTitleCase(title.ToLower()).Trim();
		title = title.FormatUnicode(200);
		return title;
	}

	public static string CleanArtist(string item)
	{
		// The Collections mapping runs on the raw text, before CleanTitle changes its case and
		// punctuation.
		item = FixMBArtists(item);
		item = CleanTitle(item);
		item = FirstArtist(item);
		return item;
	}
	/// <summary>
	/// Turns separators into spaces and removes two fixed words. It then deletes every word that
	/// IsEthnicString rejects and returns empty when 2 or fewer characters remain.
	/// </summary>
	public static string CleanArtistMetadata(string item)
	{
		if (string.IsNullOrEmpty(item))
			return string.Empty;
		if (!item.IsValidUnicode())
			item = item.CleanUnicode();
		if (item.Contains(((char)0).ToString()))
			item = item.Replace(((char)0).ToString(), " ");
		if (item.Contains(((char)65535).ToString()))
			item = item.Replace(((char)65535).ToString(), " ");
		if (item.Contains("-"))
			item = item.Replace("-", " ");
		if (item.Contains("/"))
			item = item.Replace("/", " ");
		if (item.Contains("\\"))
			item = item.Replace("\\", " ");
		if (item.Contains("\"Vocal version\"", StringComparison.InvariantCultureIgnoreCase))
			item = item.Replace("\"Vocal version\"", " ", StringComparison.InvariantCultureIgnoreCase);
		if (item.Contains(";", StringComparison.InvariantCultureIgnoreCase))
			item = item.Replace(";", " ", StringComparison.InvariantCultureIgnoreCase);
		if (item.Contains("Bittul", StringComparison.InvariantCultureIgnoreCase))
			item = item.Replace("Bittul", "", StringComparison.InvariantCultureIgnoreCase);
		if (item.Contains("Dailymotion", StringComparison.InvariantCultureIgnoreCase))
			item = item.Replace("Dailymotion", "", StringComparison.InvariantCultureIgnoreCase);
		var artists = item.Split(" ");

		for (int i = 0; i < artists.Length; i++)
		{
			// Array.IndexOf gives the first index of the word, so isLast holds only when the word
			// appears nowhere except in the last position.
			bool isLast = Array.IndexOf(artists, artists[i]) == artists.Length - 1;
			if (!artists[i].IsEthnicString() && !string.IsNullOrEmpty(artists[i]))
			{
				if (!isLast)
				{
					// A word that is not last is removed with its trailing space. The replace
					// ignores case and hits every occurrence, including inside other words.
					item = item.Replace(artists[i] + " ", "", StringComparison.InvariantCultureIgnoreCase);
				}
				else
				{
					item = item.Replace(artists[i], "", StringComparison.InvariantCultureIgnoreCase);
				}
			}
		}

		item = item.Trim();
		if (item.Contains("'"))
		{
			item = item.Replace("'", "");
		}
		if (item.Contains("-"))
		{
			item = item.Replace("-", " ");
		}
		if (item.EndsWith(","))
		{
			// A single trailing comma is cut off.
			item = item.Remove(item.LastIndexOf(",", StringComparison.InvariantCultureIgnoreCase));
		}
		if (item.Length <= 2)
		{
			return string.Empty;
		}

		return item;
	}

	private static string FixMBArtists(string item)
	{
		if (string.IsNullOrEmpty(item))
			return item;
		// Finds the first key the text contains, ignoring case, and replaces it with its mapped
		// value. For example, "The Human League" becomes "Human League". The replace itself is
		// case-sensitive.
		KeyValuePair<string, string> first = Collections.FirstOrDefault(x => item.Contains(x.Key, StringComparison.InvariantCultureIgnoreCase));
		if (!first.Equals(default(KeyValuePair<string, string>)))
		{
			item = item.Replace(first.Key, first.Value);
		}
		return item;
	}
	private static string FirstArtist(string item)
	{
		// Keeps the text before the first comma, then cuts it at the first apostrophe.
		if (item.Contains(","))
			item = item.Split(',', StringSplitOptions.None).First().Trim();
		if (item.Contains("'"))
			item = item.Remove(item.IndexOf("'", StringComparison.InvariantCultureIgnoreCase));
		return item;
	}
	public static string CleanAlbumTitle(string item)
	{
		// Returns the text after the last "/", which is checked before "\", so "Music/Album" gives
		// "Album". A trailing separator skips that check.
		if (item.Contains('/', StringComparison.InvariantCultureIgnoreCase) && !item.EndsWith('/'))
		{
			return item.Substring(item.LastIndexOf("/", StringComparison.InvariantCultureIgnoreCase) + 1);
		}
		if (item.Contains('\\', StringComparison.InvariantCultureIgnoreCase) && !item.EndsWith('\\'))
		{
			return item.Substring(item.LastIndexOf("\\", StringComparison.InvariantCultureIgnoreCase) + 1);
		}
		return item;
	}
	/// <summary>
	/// Empty input gives an empty string, and input shorter than 4 characters gives null. A date
	/// that TryParse accepts becomes its year, so "2001-05-03" gives "2001". Other text comes back
	/// unchanged.
	/// </summary>
	public static string ParseReleaseYear(string item)
	{
		if (string.IsNullOrEmpty(item))
			return string.Empty;
		if (!string.IsNullOrEmpty(item) && (item.Length >= 4))
		{
			try
			{
				if (DateTime.TryParse(item, out var parsedDate))
				{
					var year = parsedDate.Year;
					item = year.ToString();
				}
			}
			catch
			{
				var itemYear = item.Substring(0, 4);
				item = int.TryParse(itemYear, out var itemYearInt) ? itemYear : null;
			}
			return item;
		}
		return null;
	}

	/// <summary>
	/// Maps artist names to the replacement FixMBArtists applies. Only the first matching entry is
	/// used.
	/// </summary>
	private static readonly Dictionary<string, string> Collections = new()
	{
		{ "The Human League", "Human League" }
	};
}
