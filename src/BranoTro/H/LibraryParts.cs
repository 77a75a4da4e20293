// What BranoTro/MusicPlayer/AudioAnalysisObject.cs (a compilation of works: a bordero and its songs)
// names: the work (a track row with its stored id and its bordero), the SIAE catalogue answer it
// is matched against, and the library service that keeps compilations as borderos of the
// signed-in user in the local database.
global using WorkCallback = Renrozo.Models.RecognizedTrack;
using Microsoft.EntityFrameworkCore;
using Renrozo;
using Renrozo.Common.Utils.DataAccess.Models;

namespace BranoTro.H
{
    /// <summary>The observable list under the name the player uses.</summary>
    public class ObservableList<T> : Renrozo.ObservableList<T>
    {
    }
}

namespace BranoTro.MusicPlayer
{
    /// <summary>A track row with the id it is stored under and the compilation (bordero) it belongs to.</summary>
    public class Work : Models.RecognizedTrack
    {
        public int Id { get; set; }
        public int OwnerId { get; set; }

        public new Work Clone() => (Work)base.Clone();

        /// <summary>Title, artist or composer differ.</summary>
        public bool DiffersFrom(Work other) => TrackTitle != other.TrackTitle || TrackArtist != other.TrackArtist || TrackCompositor != other.TrackCompositor;
    }

    /// <summary>A work to look up in the SIAE catalogue.</summary>
    public class AnalysisRequest(string? title, string? artist) : EventArgs
    {
        public string? Title { get; } = title;
        public string? Artist { get; } = artist;
    }

    /// <summary>The catalogue row kept with a work (the programme's form of it).</summary>
    public class SiaeTrack(WorkCallback source) : Renrozo.Models.SiaeTrack(source);
}

namespace BranoTro
{
    public static class FuzzyMatcher
    {
        public static bool IsMatch(string? source, string? target, int threshold) => StringExtensions.IsSimilarTo(source ?? string.Empty, target ?? string.Empty, threshold);
    }

    /// <summary>
    /// The compilations' names and notices: the copy numbering is the program's "(n)"; the name
    /// separators of the catalogue's fields are opaque tokens like a.xt's.
    /// </summary>
    public static class Strings
    {
        public static string CopyMarker() => " (";
        public static string CopyPrefix() => " (";
        public static string CopySuffix() => ")";
        public static string RenamedProperty() => nameof(MusicPlayer.AudioAnalysisObject.Album);
        public static string[] NameSeparators() => [Renrozo.StringTable.Token(nameof(NameSeparators))];
        public static string NameJoiner() => Renrozo.StringTable.Token(nameof(NameJoiner));
    }

    /// <summary>Keeps compilations as borderos of the signed-in user, and their works as its songs.</summary>
    public static class SongLibraryService
    {
        private static string? User => Renrozo.Common.Utils.Lib.API.BaseController.CurrentLoginRequest.UserId;

        public static Task<bool> NameExistsAsync(string name) =>
            RpcHelper.WithContextAsync(c => c.Borderos.AnyAsync(b => b.BorderoUser == User && b.Name == name));

        /// <summary>A new bordero with the compilation's works; its id.</summary>
        public static Task<int> InsertAsync(MusicPlayer.AudioAnalysisObject compilation, bool withWorks) => RpcHelper.WithContextAsync(async c =>
        {
            var works = withWorks ? compilation.CachedSimilarObjects : new();
            var entity = new BorderoEntity { BorderoUser = User, Name = compilation.Album, LastModified = DateTime.Now, SongList = works.Select(w => Pages.FinalReviewController.ToSong(w)).ToList(), SongsCount = works.Count };
            c.Borderos.Add(entity);
            await c.SaveChangesAsync();
            return entity.Id;
        });

        /// <summary>The bordero takes the compilation's name and works; its id, -1 when it is gone.</summary>
        public static Task<int> UpdateAsync(MusicPlayer.AudioAnalysisObject compilation) => RpcHelper.WithContextAsync(async c =>
        {
            if (await c.Borderos.Include(b => b.SongList).FirstOrDefaultAsync(b => b.Id == compilation.Id) is not { } entity)
                return -1;
            entity.Name = compilation.Album;
            entity.SongList = compilation.CachedSimilarObjects.Select(w => Pages.FinalReviewController.ToSong(w)).ToList();
            entity.SongsCount = entity.SongList.Count;
            entity.LastModified = DateTime.Now;
            await c.SaveChangesAsync();
            return entity.Id;
        });

        public static void Sync(MusicPlayer.AudioAnalysisObject compilation) => Task.Run(() => UpdateAsync(compilation)).GetAwaiter().GetResult();

        /// <summary>The bordero is marked sent (or not).</summary>
        public static Task<bool> UpdateStateAsync(int id, bool state) => ChangeAsync(id, b => b.IsUploaded = state);

        public static Task<bool> RenameAsync(int id, string name) => ChangeAsync(id, b => b.Name = name);

        private static Task<bool> ChangeAsync(int id, Action<BorderoEntity> change) => RpcHelper.WithContextAsync(async c =>
        {
            if (await c.Borderos.FirstOrDefaultAsync(b => b.Id == id) is not { } entity)
                return false;
            change(entity);
            entity.LastModified = DateTime.Now;
            return await c.SaveChangesAsync() > 0;
        });

        public static Task AddWorksAsync(int id, List<MusicPlayer.Work> works, CancellationToken token) => RpcHelper.WithContextAsync(async c =>
        {
            var songs = works.Select(w => (Work: w, Song: Pages.FinalReviewController.ToSong(w, new SongEntity { BorderoEntityId = id }))).ToList();
            c.Songs.AddRange(songs.Select(s => s.Song));
            await c.SaveChangesAsync(token);
            songs.ForEach(s => (s.Work.Id, s.Work.OwnerId) = (s.Song.Id, id));
            return songs.Count;
        });

        public static Task UpdateWorksAsync(List<MusicPlayer.Work> works, CancellationToken token) => RpcHelper.WithContextAsync(async c =>
        {
            foreach (var work in works)
                if (await c.Songs.FirstOrDefaultAsync(s => s.Id == work.Id, token) is { } song)
                    Pages.FinalReviewController.ToSong(work, song);
            return await c.SaveChangesAsync(token);
        });

        public static Task RemoveWorksAsync(List<MusicPlayer.Work> works, CancellationToken token) => RpcHelper.WithContextAsync(async c =>
        {
            var ids = works.Select(w => w.Id).ToList();
            c.Songs.RemoveRange(await c.Songs.Where(s => ids.Contains(s.Id)).ToListAsync(token));
            return await c.SaveChangesAsync(token);
        });
    }
}
