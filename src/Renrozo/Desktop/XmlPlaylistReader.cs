/*
 * Replaces list entries ending in StaticValues.issFileExtension or xspfFileExtension with the
 * single file each one points to, changing the caller's list in place. GetPlaylistFileNameFull
 * parses the playlist as XML to read an attribute of its root element, and falls back to a text
 * scan when parsing fails. The result is accepted only if it ends with one of the given
 * extensions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Renrozo.Desktop
{
    public class XmlPlaylistReader
    {
        public static List<string> ResolvePlaylistFiles(List<string> filelist, string[] filenaming, out List<string> errorlist)
        {
            errorlist = [];
            // The loop runs over a copy of the list, so the body may add and remove entries, and
            // files added here are not scanned again as playlists.
            foreach (string issfile in filelist.Where(t => t.EndsWith(StaticValues.issFileExtension, StringComparison.InvariantCultureIgnoreCase) || t.EndsWith(StaticValues.xspfFileExtension, StringComparison.InvariantCultureIgnoreCase)).ToList())
            {
                string elementfilename = GetPlaylistFileNameFull(issfile, filenaming);
                // A location that doesn't exist is reported by its own name, and a playlist with
                // no usable location is reported by the playlist's name. Either way, the playlist
                // itself is removed.
                if (!string.IsNullOrEmpty(elementfilename))
                {
                    if (File.Exists(elementfilename))
                    {
                        filelist.Add(elementfilename);
                    }
                    else
                    {
                        errorlist.Add(elementfilename);
                    }
                }
                else
                {
                    errorlist.Add(issfile);
                }

                filelist.Remove(issfile);
            }

            return filelist;
        }

        private static string GetPlaylistFileNameFull(string filepath, string[] filenaming)
        {
            if (!File.Exists(filepath))
            {
                return null;
            }

            string xmldoctext = null;
            try
            {
                // The file's text is read as XML; when it is not well formed, the text scan below
                // runs instead.
                xmldoctext = GetLocationText(File.ReadAllText(filepath));
            }
            catch
            {
                try
                {
                    xmldoctext = GetLocationXmlText(filepath);
                }
                catch
                {
                    return null;
                }
            }

            return !string.IsNullOrEmpty(xmldoctext) && filenaming.Any(t => xmldoctext.EndsWith(t, StringComparison.InvariantCultureIgnoreCase)) ? xmldoctext : null;
        }

        private static string GetLocationText(string content)
        {
            XmlDocument xmldoc = new();
            xmldoc.LoadXml(content);
            // Reads the attribute only when the root element is named
            // StaticValues.playlistXmlName. A missing element gives null and a missing attribute
            // an empty string, and the caller rejects both.
            return xmldoc is null ? null : xmldoc[StaticValues.playlistXmlName]?.GetAttribute(StaticValues.locationXmlName);
        }

        private static string GetLocationXmlText(string filepath)
        {
            string filecontent = File.ReadAllText(filepath);
            if (string.IsNullOrEmpty(filecontent))
            {
                return null;
            }

            // The content is split into lines whatever their line endings.
            string firstlinecontent = filecontent.ReplaceLineEndings().Split(Environment.NewLine).FirstOrDefault(t => t.StartsWith(StaticValues.playlistTagPrefix, StringComparison.InvariantCultureIgnoreCase));
            if (string.IsNullOrEmpty(firstlinecontent))
            {
                return null;
            }

            ReadOnlySpan<char> locationcontentspan;
            ReadOnlySpan<char> firstlinecontentspan = firstlinecontent.AsSpan();
            // Takes the text between the location prefix and the next double quote. Without a
            // closing quote the slice throws, and the caller's catch turns that into null.
            locationcontentspan = firstlinecontentspan[(firstlinecontent.IndexOf(StaticValues.locationTagPrefix, StringComparison.InvariantCultureIgnoreCase) + StaticValues.locationTagPrefix.Length)..];
            return locationcontentspan[..locationcontentspan.IndexOf('"')].ToString();
        }
    }
}
