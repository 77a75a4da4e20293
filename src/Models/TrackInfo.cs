/*
 * The base track record that RecognizedTrack extends and SiaeTrack reads. Artist, title,
 * compositor and SiaeTrackString default to empty, while file name, cover image and link start
 * null. IsEmpty and IsValid classify how much of title, artist and compositor is filled, treating
 * null and empty alike. The three members marked JsonIgnore are left out by System.Text.Json.
 */
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using 뗷 = Renrozo.SongInsertType;

namespace Models;

public class TrackInfo
{
  /// <summary>
  /// This is a public field, not a property, and its type is the alias declared by the using
  /// directive. RecognizedTrack's flags and description all read it.
  /// </summary>
  public 뗷 SongInsertType;

  private string fileName;

  private string coverImage;

  private string appleMusicUrl;

  private bool isGettingSiaeData;

  private string trackArtist = string.Empty;

  private string trackTitle = string.Empty;

  private string trackCompositor = string.Empty;

  private string siaeTrackString = string.Empty;

  public TrackInfo()
  {
  }

  /// <summary>
  /// Stores the arguments as given, so passing null replaces the empty-string defaults with null.
  /// </summary>
  public TrackInfo(string trackTitle, string trackArtist, string trackCompositor)
  {
    this.trackTitle = trackTitle;
    this.trackArtist = trackArtist;
    this.trackCompositor = trackCompositor;
  }

  public string TrackArtist
  {
    get
    {
      return this.trackArtist;
    }
    set
    {
      this.trackArtist = value;
    }
  }

  public string TrackTitle
  {
    get
    {
      return this.trackTitle;
    }
    set
    {
      this.trackTitle = value;
    }
  }

  public string TrackCompositor
  {
    get
    {
      return this.trackCompositor;
    }
    set
    {
      this.trackCompositor = value;
    }
  }

  public string SiaeTrackString
  {
    get
    {
      return this.siaeTrackString;
    }
    set
    {
      this.siaeTrackString = value;
    }
  }

  public string FileName
  {
    get
    {
      return this.fileName;
    }
    set
    {
      this.fileName = value;
    }
  }

  public string CoverImage
  {
    get
    {
      return this.coverImage;
    }
    set
    {
      this.coverImage = value;
    }
  }

  public string AppleMusicUrl
  {
    get
    {
      return this.appleMusicUrl;
    }
    set
    {
      this.appleMusicUrl = value;
    }
  }

  [JsonIgnore]
  public bool IsGettingSiaeData
  {
    get
    {
      return this.isGettingSiaeData;
    }
    set
    {
      this.isGettingSiaeData = value;
    }
  }

  /// <summary>
  /// True only when all three fields are null or empty. Whitespace-only text counts as filled.
  /// </summary>
  [JsonIgnore]
  public bool IsEmpty => string.IsNullOrEmpty(this.TrackTitle) && string.IsNullOrEmpty(this.TrackCompositor) && string.IsNullOrEmpty(this.TrackArtist);

  /// <summary>
  /// Requires a title plus an artist or a compositor. Title "A" with compositor "C" and no artist
  /// is valid. An artist alone is neither valid nor empty.
  /// </summary>
  [JsonIgnore]
  public bool IsValid => !string.IsNullOrEmpty(this.TrackTitle) && (!string.IsNullOrEmpty(this.TrackArtist) || !string.IsNullOrEmpty(this.TrackCompositor));
}
