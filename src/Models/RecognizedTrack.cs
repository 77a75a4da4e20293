/*
 * Extends TrackInfo into an observable track with list position fields, insert-type flags and a
 * display text derived from SongInsertType. Two methods compare tracks. IsSameTrack first rewrites
 * the spacing of both tracks' artist, title and compositor, so calling it changes the objects it
 * compares. No setter here raises change events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Renrozo.Resources;
using a;

namespace Models;

public class RecognizedTrack : global::Models.TrackInfo, INotifyPropertyChanged
{
  private int number;

  private int position;

  public event PropertyChangedEventHandler PropertyChanged;

  public int Number
  {
    get
    {
      return this.number;
    }
    set
    {
      this.number = value;
    }
  }

  public int Position
  {
    get
    {
      return this.position;
    }
    set
    {
      this.position = value;
    }
  }

  /// <summary>
  /// Each flag compares SongInsertType with one enum member, so at most one of the four is true.
  /// Any other value makes all four false.
  /// </summary>
  public bool IsManuallyInserted => base.SongInsertType == Renrozo.SongInsertType.뙍;

  public bool IsRecognizedByListening => base.SongInsertType == Renrozo.SongInsertType.똜;

  public bool IsRecognizedByFile => base.SongInsertType == Renrozo.SongInsertType.뙠;

  public bool IsRecognizedByDevice => base.SongInsertType == Renrozo.SongInsertType.뙇;

  public string InsertTypeDescription
  {
    get
    {
      // Only the file case appends text: the resource, then the string from xt.뙝똊(), then
      // FileName. The default arm covers 뙍 and any unlisted value.
      return base.SongInsertType switch
      {
        Renrozo.SongInsertType.뙠 => Resources.RecognizedByFile + xt.뙝똊() + base.FileName, 
        Renrozo.SongInsertType.똜 => Resources.RecognizedByListening, 
        Renrozo.SongInsertType.뙇 => Resources.RecognizedByDevice, 
        _ => Resources.ManuallyInserted, 
      };
    }
  }

  /// <summary>
  /// This constructor and the parameterless one leave SongInsertType at its enum default and
  /// FileName null.
  /// </summary>
  public RecognizedTrack(string title, string artist, string compositor = "")
  {
    base.TrackTitle = title;
    base.TrackArtist = artist;
    base.TrackCompositor = compositor;
  }

  public RecognizedTrack(string title, string artist, string compositor, string fileName, Renrozo.SongInsertType insertType)
  {
    base.TrackTitle = title;
    base.TrackArtist = artist;
    base.TrackCompositor = compositor;
    base.SongInsertType = insertType;
    base.FileName = fileName;
  }

  public RecognizedTrack(Models.AcquiredSong entity)
  {
    base.TrackTitle = entity.TrackTitle;
    base.TrackArtist = entity.TrackArtist;
    base.TrackCompositor = entity.TrackCompositor;
    base.SongInsertType = entity.SongInsertType;
    base.FileName = entity.FileName;
  }

  public RecognizedTrack()
  {
  }

  /// <summary>
  /// A shallow copy. It also copies the PropertyChanged delegate, so handlers attached to the
  /// original receive the clone's notifications.
  /// </summary>
  public RecognizedTrack Clone()
  {
    return (RecognizedTrack)MemberwiseClone();
  }

  /// <summary>
  /// Returns true at the first field, checked as compositor, then artist, then title, that is
  /// non-blank here and blank in other. Fields that only other has are ignored. So a track with
  /// only a compositor and one with only a title are each more complete than the other.
  /// </summary>
  public bool IsMoreCompleteThan(RecognizedTrack other)
  {
    if (!string.IsNullOrWhiteSpace(base.TrackCompositor) && string.IsNullOrWhiteSpace(other.TrackCompositor))
    {
      return true;
    }

    if (!string.IsNullOrWhiteSpace(base.TrackArtist) && string.IsNullOrWhiteSpace(other.TrackArtist))
    {
      return true;
    }

    if (!string.IsNullOrWhiteSpace(base.TrackTitle) && string.IsNullOrWhiteSpace(other.TrackTitle))
    {
      return true;
    }

    return false;
  }

  /// <summary>
  /// Returns false for null or non-RecognizedTrack input and true for the same reference.
  /// </summary>
  public bool IsSameTrack(object other)
  {
    if (!(other is RecognizedTrack obj))
    {
      return false;
    }

    if (obj == this)
    {
      return true;
    }

    // Split(' ') breaks only on spaces, and the filter drops empty or whitespace-only pieces. The
    // remaining pieces are rejoined with the string from xt.똄(). For example, "  Foo   Bar " keeps
    // "Foo" and "Bar". Null or empty fields are left untouched.
    if (!string.IsNullOrEmpty(obj.TrackArtist))
    {
      IEnumerable<string> artistWords = from s in obj.TrackArtist.Split(' ')
        where !string.IsNullOrWhiteSpace(s)
        select s;
      obj.TrackArtist = string.Join(xt.똄(), artistWords);
    }

    if (!string.IsNullOrEmpty(obj.TrackTitle))
    {
      IEnumerable<string> titleWords = from s in obj.TrackTitle.Split(' ')
        where !string.IsNullOrWhiteSpace(s)
        select s;
      obj.TrackTitle = string.Join(xt.똄(), titleWords);
    }

    if (!string.IsNullOrEmpty(obj.TrackCompositor))
    {
      IEnumerable<string> compositorWords = from s in obj.TrackCompositor.Split(' ')
        where !string.IsNullOrWhiteSpace(s)
        select s;
      obj.TrackCompositor = string.Join(xt.똄(), compositorWords);
    }

    if (!string.IsNullOrEmpty(base.TrackArtist))
    {
      IEnumerable<string> ownArtistWords = from s in base.TrackArtist.Split(' ')
        where !string.IsNullOrWhiteSpace(s)
        select s;
      base.TrackArtist = string.Join(xt.똄(), ownArtistWords);
    }

    if (!string.IsNullOrEmpty(base.TrackTitle))
    {
      IEnumerable<string> ownTitleWords = from s in base.TrackTitle.Split(' ')
        where !string.IsNullOrWhiteSpace(s)
        select s;
      base.TrackTitle = string.Join(xt.똄(), ownTitleWords);
    }

    if (!string.IsNullOrEmpty(base.TrackCompositor))
    {
      IEnumerable<string> ownCompositorWords = from s in base.TrackCompositor.Split(' ')
        where !string.IsNullOrWhiteSpace(s)
        select s;
      base.TrackCompositor = string.Join(xt.똄(), ownCompositorWords);
    }

    // Titles must be equal, ignoring case under the invariant culture. In addition, other needs a
    // non-empty artist or a non-empty compositor equal to this track's. Two empty titles count as
    // equal. For example, "Song" by "ARTIST" matches "song" by "artist" with no compositor.
    if (string.Equals(base.TrackTitle, obj.TrackTitle, StringComparison.InvariantCultureIgnoreCase) && ((!string.IsNullOrEmpty(obj.TrackArtist) && string.Equals(base.TrackArtist, obj.TrackArtist, StringComparison.InvariantCultureIgnoreCase)) || (!string.IsNullOrEmpty(obj.TrackCompositor) && string.Equals(base.TrackCompositor, obj.TrackCompositor, StringComparison.InvariantCultureIgnoreCase))))
    {
      return true;
    }

    // The fallback requires NameMatcher.IsMatch with 40 to pass for all three fields, and other
    // must have both a non-empty artist and a non-empty compositor.
    if (global::Models.NameMatcher.IsMatch(base.TrackTitle, obj.TrackTitle, 40) && !string.IsNullOrEmpty(obj.TrackArtist) && global::Models.NameMatcher.IsMatch(base.TrackArtist, obj.TrackArtist, 40) && !string.IsNullOrEmpty(obj.TrackCompositor) && global::Models.NameMatcher.IsMatch(base.TrackCompositor, obj.TrackCompositor, 40))
    {
      return true;
    }

    return false;
  }

  protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
  {
    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
  }

  /// <summary>
  /// Raises four PropertyChanged events, in this order, using names from xt members. SongInsertType
  /// is a plain field, so assigning it announces nothing by itself.
  /// </summary>
  public void NotifyInsertTypeChanged()
  {
    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(xt.똜뙁()));
    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(xt.똲똪()));
    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(xt.똲똿()));
    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(xt.똲똧()));
  }
}
