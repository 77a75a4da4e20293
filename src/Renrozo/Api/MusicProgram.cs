namespace Renrozo.Api;

/// <summary>
/// A music programme of the SIAE portal as the program lists it: dates already formatted.
/// </summary>
public class MusicProgram
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Numero { get; set; }
    public string DataOraInizio { get; set; }
    public string DataOraFine { get; set; }
    public string Day { get; set; }
    public string Kind { get; set; }
    public string State { get; set; }
}
