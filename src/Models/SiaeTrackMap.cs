/*
 * Tells CsvHelper to place SiaeTrack's five properties in fixed columns 0 to 4, in the order
 * Titolo, Autore, Compositore, Performer, Durata.
 */
using System;
using CsvHelper.Configuration;

namespace Models;

public class SiaeTrackMap : ClassMap<SiaeTrack>
{
  public SiaeTrackMap()
  {
    base.Map((SiaeTrack m) => m.Titolo).Index(0);
    base.Map((SiaeTrack m) => m.Autore).Index(1);
    base.Map((SiaeTrack m) => m.Compositore).Index(2);
    base.Map((SiaeTrack m) => m.Performer).Index(3);
    base.Map((SiaeTrack m) => m.Durata).Index(4);
  }
}
