/*
 * Expands M3U and M3U8 entries in a file list into the media files they name, changing the
 * caller's list in place and returning that same instance. ResolvePlaylistFiles walks the list by
 * index and replaces each playlist with what ReadPlaylistFile returns. Entries that could not be
 * found are gathered into one out list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Renrozo.Desktop
{
    public class M3uPlaylistReader
    {
        public static List<string> ResolvePlaylistFiles(List<string> filelist, string[] playlistextensions, out List<string> notfoundfilenamelist)
        {
            notfoundfilenamelist = [];
            HashSet<string> expanded = new(StringComparer.InvariantCultureIgnoreCase);
            for (int i = 0; i < filelist.Count; i++)
            {
                string file = filelist[i];
                if (file.EndsWith(StaticValues.m3uFileExtension, StringComparison.InvariantCultureIgnoreCase) || file.EndsWith(StaticValues.m3u8FileExtension, StringComparison.InvariantCultureIgnoreCase))
                {
                    // A playlist already expanded is only removed, so playlists that name
                    // themselves or each other end.
                    if (!expanded.Add(Path.GetFullPath(file)))
                    {
                        filelist.Remove(file);
                        // Earlier playlist entries have already been removed, so Remove takes the
                        // one at i. Stepping i back keeps the entry that slides into that slot
                        // from being skipped.
                        i--;
                        continue;
                    }

                    List<string> playlistfiles = ReadPlaylistFile(file, playlistextensions, out List<string> playlistnotfoundlist);
                    foreach (string listfile in playlistfiles)
                    {
                        // Appended entries are checked again later in the loop, so nested
                        // playlists are expanded too, each once.
                        filelist.Add(listfile);
                    }

                    notfoundfilenamelist.AddRange(playlistnotfoundlist);
                    filelist.Remove(file);
                    i--;
                }
            }

            return filelist;
        }

        private static List<string> ReadPlaylistFile(string filepath, string[] filenaming, out List<string> notfoundfilenamelist)
        {
            List<string> list = [];
            notfoundfilenamelist = [];
            // A missing or unreadable playlist file throws here and out of ResolvePlaylistFiles.
            string[] playlistlines = File.ReadAllLines(filepath);
            string filedirname = Path.GetDirectoryName(filepath);
            foreach (string playlistline in playlistlines)
            {
                // Skips blank lines, lines starting with '#', lines not ending in one of the given
                // extensions, and lines already taken from this playlist. The same entry in two
                // different playlists is still added twice.
                if (string.IsNullOrEmpty(playlistline) || playlistline.StartsWith('#') || !filenaming.Any(t => playlistline.EndsWith(t, StringComparison.InvariantCultureIgnoreCase)) || list.Contains(playlistline))
                {
                    continue;
                }

                // A line is tried first as written, absolute or relative to the working directory,
                // and then relative to the playlist's folder.
                if (File.Exists(playlistline))
                {
                    list.Add(playlistline);
                }
                else if (File.Exists(filedirname + Path.DirectorySeparatorChar + playlistline))
                {
                    list.Add(filedirname + Path.DirectorySeparatorChar + playlistline);
                }
                else if (playlistline.Contains('\\', StringComparison.InvariantCultureIgnoreCase) || playlistline.Contains('/', StringComparison.InvariantCultureIgnoreCase))
                {
                    notfoundfilenamelist.Add(playlistline);
                }
                else
                {
                    notfoundfilenamelist.Add(filedirname + Path.DirectorySeparatorChar + playlistline);
                }
            }

            return list;
        }
    }
}
