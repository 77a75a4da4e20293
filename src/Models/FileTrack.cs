namespace Models;

/// <summary>
/// A track built from an audio file; each field is derived from the path through the 뗼 helpers.
/// </summary>
public class FileTrack : global::Models.RecognizedTrack
{
  public FileTrack(string filePath)
  {
    base.FileName = global::Models.TagNames.뙉(filePath);
    base.TrackArtist = global::Models.TagNames.똜(filePath, false);
    base.TrackTitle = global::Models.TagNames.뙍(filePath, false);
    base.TrackCompositor = global::Models.TagNames.뙍(filePath);
  }
}
