using Models;

namespace Renrozo.Common.Models.DTO.Soldaro;

/// <summary>
/// An open setlist of the SIAE portal with its songs.
/// </summary>
public class EventoDto
{
    public string Id { get; set; }
    public string ClubName { get; set; }
    public List<TrackInfo> Brani { get; } = new();
}
