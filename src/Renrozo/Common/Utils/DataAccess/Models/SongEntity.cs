/*
 * Stored song row with track metadata, file name, insert type, cover and Apple Music link.
 */
using System.ComponentModel.DataAnnotations;
using Renrozo;

namespace Renrozo.Common.Utils.DataAccess.Models;

public class SongEntity
{
    /// <summary>
    /// Matches BorderoEntity plus Id, so Entity Framework treats it as the owning bordero's foreign
    /// key.
    /// </summary>
    public int BorderoEntityId { get; set; }
    [Key] public int Id { get; set; }
    public string? TrackArtist { get; set; }
    public string? TrackTitle { get; set; }
    public string? TrackCompositor { get; set; }
    public string? SiaeTrackString { get; set; }
    public string? FileName { get; set; }
    public SongInsertType SongInsertType { get; set; }

    public string? CoverImage { get; set; }
    public string? AppleMusicUrl { get; set; }
}
