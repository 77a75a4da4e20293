/*
 * Plain data classes for the music-programme workflow: tracks in two shapes, programmes and their
 * status names, reply and request wrappers, a service address, and the user session. SiaeTrack and
 * RecognizedTrack hold the same ten fields, and each has a constructor that copies all of them
 * from the other, so a track can pass back and forth without losing data. System.Text.Json
 * attributes fix the JSON names of MusicProgram and route the nullable long fields of both track
 * types through NullableLongConverter. Apart from ServiceUrl, whose constructor parses its
 * address, no class here validates or derives any value.
 */
using System;
using Renrozo.Desktop.Functions;
using Models;

namespace Renrozo.Models
{
    public class SiaeTrack
    {
        private string _titolo;
        private string _artista;
        private string _performer;
        private string _autore;
        private string _compositore;
        private string _codiceIsrc;
        private string _codiceOpera;
        /// <summary>
        /// Nullable, so null means no master id and no duration, which is distinct from a stored 0.
        /// </summary>
        private long? _idMaster;
        private long? _durata;
        /// <summary>
        /// Kept apart from _durata: nothing here computes it from the duration, so whoever fills a
        /// track must set both and keep them consistent.
        /// </summary>
        private bool _durataMeno30Sec;

        public string Titolo
        {
            get => _titolo;
            set => _titolo = value;
        }

        public string Artista
        {
            get => _artista;
            set => _artista = value;
        }

        public string Performer
        {
            get => _performer;
            set => _performer = value;
        }

        public string Autore
        {
            get => _autore;
            set => _autore = value;
        }

        public string Compositore
        {
            get => _compositore;
            set => _compositore = value;
        }

        public string CodiceIsrc
        {
            get => _codiceIsrc;
            set => _codiceIsrc = value;
        }

        public string CodiceOpera
        {
            get => _codiceOpera;
            set => _codiceOpera = value;
        }

        /// <summary>
        /// System.Text.Json applies this converter whenever the property is read or written, in
        /// place of its default handling for long?.
        /// </summary>
        [System.Text.Json.Serialization.JsonConverter(typeof(NullableLongConverter))]
        public long? IdMaster
        {
            get => _idMaster;
            set => _idMaster = value;
        }

        [System.Text.Json.Serialization.JsonConverter(typeof(NullableLongConverter))]
        public long? Durata
        {
            get => _durata;
            set => _durata = value;
        }

        public bool DurataMeno30Sec
        {
            get => _durataMeno30Sec;
            set => _durataMeno30Sec = value;
        }

        public SiaeTrack()
        {
        }

        /// <summary>
        /// Sets only performer, title and composer, in that parameter order, which differs from the
        /// property order. All other strings stay null, both nullable longs stay null and
        /// DurataMeno30Sec stays false.
        /// </summary>
        public SiaeTrack(
            string performer,
            string titolo,
            string compositore
        )
        {
            Performer = performer;
            Titolo = titolo;
            Compositore = compositore;
        }

        /// <summary>
        /// Copies a recognized track into the form used for the programme, every field including
        /// the ISRC, as the reverse constructor does.
        /// </summary>
        public SiaeTrack(RecognizedTrack source)
        {
            // A null source throws NullReferenceException on this first read, before any field is
            // assigned.
            Titolo = source.Titolo;
            Artista = source.Artista;
            Performer = source.Performer;
            Autore = source.Autore;
            Compositore = source.Compositore;
            CodiceIsrc = source.CodiceIsrc;
            CodiceOpera = source.CodiceOpera;
            IdMaster = source.IdMaster;
            Durata = source.Durata;
            DurataMeno30Sec = source.DurataMeno30Sec;
        }
    }

    public class MusicProgram
    {
        private long _idProgrammaMusicale;
        private long _numeroProgramma;
        private string _stato;
        private string _tipoProgramma;
        /// <summary>
        /// Nullable, so a programme may lack a start or end time. No check here keeps the end after
        /// the start.
        /// </summary>
        private DateTime? _dataOraInizio;
        private DateTime? _dataOraFine;
        private string _denominazioneLocale;

        /// <summary>
        /// Each property pins its camelCase JSON name, so renaming a C# property does not change
        /// the serialized form.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("idProgrammaMusicale")]
        public long IdProgrammaMusicale
        {
            get => _idProgrammaMusicale;
            set => _idProgrammaMusicale = value;
        }

        [System.Text.Json.Serialization.JsonPropertyName("numeroProgramma")]
        public long NumeroProgramma
        {
            get => _numeroProgramma;
            set => _numeroProgramma = value;
        }

        [System.Text.Json.Serialization.JsonPropertyName("stato")]
        public string Stato
        {
            get => _stato;
            set => _stato = value;
        }

        [System.Text.Json.Serialization.JsonPropertyName("tipoProgramma")]
        public string TipoProgramma
        {
            get => _tipoProgramma;
            set => _tipoProgramma = value;
        }

        [System.Text.Json.Serialization.JsonPropertyName("dataOraInizio")]
        public DateTime? DataOraInizio
        {
            get => _dataOraInizio;
            set => _dataOraInizio = value;
        }

        [System.Text.Json.Serialization.JsonPropertyName("dataOraFine")]
        public DateTime? DataOraFine
        {
            get => _dataOraFine;
            set => _dataOraFine = value;
        }

        [System.Text.Json.Serialization.JsonPropertyName("denominazioneLocale")]
        public string DenominazioneLocale
        {
            get => _denominazioneLocale;
            set => _denominazioneLocale = value;
        }

        public MusicProgram()
        {
        }
    }

    /// <summary>
    /// Carries the same ten fields as SiaeTrack under the same names, declared in a different
    /// order.
    /// </summary>
    public class RecognizedTrack
    {
        private string _titolo;
        private string _autore;
        private string _compositore;
        private string _performer;
        private string _artista;
        private long? _durata;
        private long? _idMaster;
        private bool _durataMeno30Sec;
        private string _codiceIsrc;
        private string _codiceOpera;

        public string Titolo
        {
            get => _titolo;
            set => _titolo = value;
        }

        public string Autore
        {
            get => _autore;
            set => _autore = value;
        }

        public string Compositore
        {
            get => _compositore;
            set => _compositore = value;
        }

        public string Performer
        {
            get => _performer;
            set => _performer = value;
        }

        public string Artista
        {
            get => _artista;
            set => _artista = value;
        }

        [System.Text.Json.Serialization.JsonConverter(typeof(NullableLongConverter))]
        public long? Durata
        {
            get => _durata;
            set => _durata = value;
        }

        [System.Text.Json.Serialization.JsonConverter(typeof(NullableLongConverter))]
        public long? IdMaster
        {
            get => _idMaster;
            set => _idMaster = value;
        }

        public bool DurataMeno30Sec
        {
            get => _durataMeno30Sec;
            set => _durataMeno30Sec = value;
        }

        public string CodiceIsrc
        {
            get => _codiceIsrc;
            set => _codiceIsrc = value;
        }

        public string CodiceOpera
        {
            get => _codiceOpera;
            set => _codiceOpera = value;
        }

        public RecognizedTrack()
        {
        }

        /// <summary>
        /// Like the three-argument SiaeTrack constructor, this fills only these three fields and
        /// leaves the rest at their defaults.
        /// </summary>
        public RecognizedTrack(string performer, string titolo, string compositore)
        {
            Performer = performer;
            Titolo = titolo;
            Compositore = compositore;
        }

        /// <summary>
        /// Mirror of SiaeTrack(RecognizedTrack). A field added to either class must be added to
        /// both copy constructors, or it is silently dropped on conversion. A null source throws
        /// before any field is set.
        /// </summary>
        public RecognizedTrack(SiaeTrack source)
        {
            Titolo = source.Titolo;
            Autore = source.Autore;
            Compositore = source.Compositore;
            Performer = source.Performer;
            Artista = source.Artista;
            DurataMeno30Sec = source.DurataMeno30Sec;
            CodiceIsrc = source.CodiceIsrc;
            CodiceOpera = source.CodiceOpera;
            Durata = source.Durata;
            IdMaster = source.IdMaster;
        }
    }

    public static class MusicProgramStatus
    {
        /// <summary>
        /// These are const, so their text is compiled into every caller, and a caller built against
        /// an old value keeps it until rebuilt.
        /// </summary>
        public const string DaCompilare = "Da Compilare";
        public const string DaRiconsegnare = "Da Riconsegnare";
        public const string Compilato = "Compilato";
        public const string RiconsegnatoASIAE = "Riconsegnato a SIAE";
        public const string Annullato = "Annullato";

        /// <summary>
        /// Built once, when the class is first used, from the two Strings calls. The array is not
        /// rebuilt later, so it keeps whatever text those calls returned at that moment.
        /// </summary>
        public static string[] ProgrammiDaCompilare = [Strings.EditableProgramState1(), Strings.EditableProgramState2()];
    }

    public class ApiResponse
    {
        private string _status;
        private string _message;
        private object _response;

        public string Status
        {
            get => _status;
            set => _status = value;
        }

        public string Message
        {
            get => _message;
            set => _message = value;
        }

        /// <summary>
        /// Typed as object, so callers must cast or convert it to the shape they expect. Nothing
        /// here records which type was stored.
        /// </summary>
        public object Response
        {
            get => _response;
            set => _response = value;
        }

        public ApiResponse()
        {
        }
    }

    public class ServiceUrl
    {
        private string _url;
        private Uri _uri;

        /// <summary>
        /// Url and Uri are set together only in the constructor. Afterwards each setter is
        /// independent, so assigning one leaves the other unchanged.
        /// </summary>
        public string Url
        {
            get => _url;
            set => _url = value;
        }

        public Uri Uri
        {
            get => _uri;
            set => _uri = value;
        }

        /// <summary>
        /// new Uri throws ArgumentNullException for null and UriFormatException for a string that
        /// is not an absolute URI, so a bad address fails at construction rather than at first use.
        /// </summary>
        public ServiceUrl(string url)
        {
            Url = url;
            Uri = new Uri(url);
        }
    }

    public class RecognitionRequest
    {
        /// <summary>
        /// Holds the sample by reference. No copy is made, and null is accepted.
        /// </summary>
        private AudioSample _audioSample;

        public AudioSample AudioSample
        {
            get => _audioSample;
            set => _audioSample = value;
        }

        public RecognitionRequest()
        {
        }

        /// <summary>
        /// Stores the given sample as is, null included, so a null argument yields a request with
        /// no audio.
        /// </summary>
        public RecognitionRequest(AudioSample audioSample)
        {
            AudioSample = audioSample;
        }
    }

    /// <summary>
    /// Pairs an artist with a title. No JSON attributes here, so serialized names follow the
    /// settings of whichever serializer is used.
    /// </summary>
    public class TrackArtistTitle {
        private string _trackArtist;
        private string _trackTitle;

        public string TrackArtist {
            get => _trackArtist;
            set => _trackArtist = value;
        }

        public string TrackTitle {
            get => _trackTitle;
            set => _trackTitle = value;
        }

        public TrackArtistTitle() {
        }
    }

    /// <summary>
    /// Wraps a single composer string. It may be null and is never checked.
    /// </summary>
    public class TrackCompositorInfo {
        private string _trackCompositor;

        public string TrackCompositor {
            get => _trackCompositor;
            set => _trackCompositor = value;
        }

        public TrackCompositorInfo() {
        }
    }

    /// <summary>
    /// Holds the signed-in user's details. The token is kept as an opaque string: nothing here
    /// parses it, reads its claims or checks its expiry.
    /// </summary>
    public class UserSession {
        private string _name;
        private string _userId;
        private string _email;
        private string _jwtToken;

        public string Name {
            get => _name;
            set => _name = value;
        }

        public string UserId {
            get => _userId;
            set => _userId = value;
        }

        public string Email {
            get => _email;
            set => _email = value;
        }

        public string JwtToken {
            get => _jwtToken;
            set => _jwtToken = value;
        }

        public UserSession() {
        }
    }

    /// <summary>
    /// Wraps one flag. Result stays false until something assigns it, so an unset value cannot be
    /// told apart from a real false.
    /// </summary>
    public class BoolResult {
        private bool _result;

        public bool Result {
            get => _result;
            set => _result = value;
        }

        public BoolResult() {
        }
    }
}
