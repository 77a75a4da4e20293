/*
 * Builds a track from a file path. File name, artist, title and composer are all read through
 * TagNames, and SongInsertType keeps its default.
 */
namespace Models;

public class FileTrack : global::Models.RecognizedTrack
{
  public FileTrack(string filePath)
  {
    base.FileName = global::Models.TagNames.FileName(filePath);
    base.TrackArtist = global::Models.TagNames.Artist(filePath, false);
    base.TrackTitle = global::Models.TagNames.Title(filePath, false);
    base.TrackCompositor = global::Models.TagNames.Composer(filePath);
  }
}
