/*
 * A flat row of five strings for CSV mapping, filled from a TrackInfo. The title and compositor
 * are copied, and the artist goes into Performer. Autore and Durata start empty.
 */
using System;

namespace Models;

public class SiaeTrack
{
  private string titolo;

  private string autore;

  private string compositore;

  private string performer;

  private string durata;

  public string Titolo
  {
    get
    {
      return this.titolo;
    }
    set
    {
      this.titolo = value;
    }
  }

  public string Autore
  {
    get
    {
      return this.autore;
    }
    set
    {
      this.autore = value;
    }
  }

  public string Compositore
  {
    get
    {
      return this.compositore;
    }
    set
    {
      this.compositore = value;
    }
  }

  public string Performer
  {
    get
    {
      return this.performer;
    }
    set
    {
      this.performer = value;
    }
  }

  public string Durata
  {
    get
    {
      return this.durata;
    }
    set
    {
      this.durata = value;
    }
  }

  public SiaeTrack()
  {
  }

  public SiaeTrack(TrackInfo track)
  {
    // The null-coalescing fallbacks keep the Contains and IndexOf calls below from throwing on a
    // null field.
    this.Titolo = track.TrackTitle ?? string.Empty;
    this.Autore = string.Empty;
    this.Compositore = track.TrackCompositor ?? string.Empty;
    this.Performer = track.TrackArtist ?? string.Empty;
    this.Durata = string.Empty;
    // Each of the three copied fields is cut at the first case-insensitive occurrence of the
    // string from xt.뙜(). If it starts at index 7, Substring keeps characters 0 to 6. If it starts
    // at index 0, the field becomes empty.
    if (this.Compositore.Contains(a.xt.뙜(), StringComparison.InvariantCultureIgnoreCase))
    {
      this.Compositore = this.Compositore.Substring(0, this.Compositore.IndexOf(a.xt.뙜(), StringComparison.InvariantCultureIgnoreCase));
    }

    if (this.Titolo.Contains(a.xt.뙜(), StringComparison.InvariantCultureIgnoreCase))
    {
      this.Titolo = this.Titolo.Substring(0, this.Titolo.IndexOf(a.xt.뙜(), StringComparison.InvariantCultureIgnoreCase));
    }

    if (this.Performer.Contains(a.xt.뙜(), StringComparison.InvariantCultureIgnoreCase))
    {
      this.Performer = this.Performer.Substring(0, this.Performer.IndexOf(a.xt.뙜(), StringComparison.InvariantCultureIgnoreCase));
    }
  }
}
