using Renrozo.Helpers;

namespace Models;

/// <summary>
/// The tag reader (LocalTagReader) under the names the track classes call, with the file-name getter.
/// </summary>
public static class TagNames
{
    public static string FileName(string path) => System.IO.Path.GetFileName(path);

    public static string Artist(string path, bool useFilename) => LocalTagReader.GetArtist(path, useFilename);

    public static string Title(string path, bool useFilename) => LocalTagReader.GetTitle(path, useFilename);

    public static string Composer(string path) => LocalTagReader.GetComposer(path);
}
