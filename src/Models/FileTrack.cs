namespace Models;

/// <summary>
/// A track built from an audio file; each field is derived from the path through the 뗼 helpers.
/// </summary>
public class FileTrack : global::Models.RecognizedTrack
{
  public FileTrack(string filePath)
  {
    base.FileName = global::Models.뗼.뙉(filePath);
    base.TrackArtist = global::Models.뗼.똜(filePath, false);
    base.TrackTitle = global::Models.뗼.뙍(filePath, false);
    base.TrackCompositor = global::Models.뗼.뙍(filePath);
  }
}
