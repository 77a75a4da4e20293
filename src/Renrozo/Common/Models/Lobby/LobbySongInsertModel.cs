/*
 * Track model for lobby inserts that extends the aliased TrackInfo base with a category, filling
 * the inherited title, artist, compositor, insert type and file name in one constructor.
 */
using Renrozo.Common.Models.EntityModels;
using TrackModelBase = Models.TrackInfo;

namespace Renrozo.Common.Models.Lobby;

public class LobbySongInsertModel : TrackModelBase
{
    public LobbySongInsertModel(string trackTitle, string trackArtist, string trackCompositor,
        LobbyCategoryModel category, SongInsertType songInsertType, string? fileName = null)
    {
        Category = category;
        TrackTitle = trackTitle;
        TrackArtist = trackArtist;
        TrackCompositor = trackCompositor;
        SongInsertType = songInsertType;
        // FileName stays null when the caller omits it.
        FileName = fileName;
    }

    public LobbyCategoryModel Category { get; set; }
}
