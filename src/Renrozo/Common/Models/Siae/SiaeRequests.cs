namespace Renrozo.Common.Models.Siae;

/// <summary>
/// The empty body of the portal's delete call.
/// </summary>
public class EmptyRequest
{
}

// Bodies and answers of portal calls that no part of the program makes yet.
public class PublishRequest { }
public class EventoPublish { }
public class SpostaRequest { }
public class SpostaResult { }
public class EventCustomersResponseApiModel { }
public class DatiProgrammiMusicaliResponseApiModel { }
public class EtichettaResponseApiModel { }
