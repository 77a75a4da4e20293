using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Renrozo;
using Renrozo.Common.Utils.DataAccess;
using Renrozo.Common.Utils.DataAccess.Models;
using Models;

namespace RenrozoDesktop.Models;

/// <summary>
/// A bordero saved in the local database, with its songs, as the bordero dialogs show it.
/// </summary>
public class Bordero
{
    public Bordero(BorderoEntity entity)
    {
        Id = entity.Id;
        PlaylistName = entity.Name ?? string.Empty;
        PlaylistDate = entity.LastModified;
        IsUploaded = entity.IsUploaded;
        Songs = entity.SongList?.OrderBy(s => s.Id).Select(s => new TrackInfo(s.TrackTitle ?? string.Empty, s.TrackArtist ?? string.Empty, s.TrackCompositor ?? string.Empty)
        {
            SongInsertType = s.SongInsertType,
            SiaeTrackString = s.SiaeTrackString ?? string.Empty,
            FileName = s.FileName,
            CoverImage = s.CoverImage,
            AppleMusicUrl = s.AppleMusicUrl,
        }).ToList() ?? new List<TrackInfo>();
    }

    public int Id { get; }

    public string PlaylistName { get; private set; }

    public DateTime PlaylistDate { get; private set; }

    public bool IsUploaded { get; }

    public List<TrackInfo> Songs { get; }

    /// <summary>
    /// Reads a bordero with its songs; null when it is not there.
    /// </summary>
    public static async Task<Bordero?> LoadAsync(int id)
    {
        using var scope = RpcHelper.GetServiceProvider()!.CreateScope();
        await using var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
        var entity = await context.Borderos.AsNoTracking().Include(b => b.SongList).FirstOrDefaultAsync(b => b.Id == id);
        return entity == null ? null : new Bordero(entity);
    }

    /// <summary>
    /// Renames the bordero in the database; without keepDate it also takes today's date.
    /// </summary>
    public async Task<bool> RenameBordero(string name, bool keepDate)
    {
        var date = keepDate ? PlaylistDate : DateTime.Now;
        using var scope = RpcHelper.GetServiceProvider()!.CreateScope();
        await using var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
        var renamed = await context.Borderos.Where(b => b.Id == Id)
            .ExecuteUpdateAsync(b => b.SetProperty(x => x.Name, name).SetProperty(x => x.LastModified, date)) > 0;
        if (renamed)
        {
            PlaylistName = name;
            PlaylistDate = date;
        }
        return renamed;
    }
}
