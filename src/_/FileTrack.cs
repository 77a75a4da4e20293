namespace 똻;

/// <summary>
/// A track built from an audio file; each field is derived from the path through the 뗼 helpers.
/// </summary>
public class FileTrack : global::뙠.RecognizedTrack
{
  public FileTrack(string filePath)
  {
    base.FileName = global::뙍.뗼.뙉(filePath);
    base.TrackArtist = global::뙍.뗼.똜(filePath, false);
    base.TrackTitle = global::뙍.뗼.뙍(filePath, false);
    base.TrackCompositor = global::뙍.뗼.뙍(filePath);
  }
}
