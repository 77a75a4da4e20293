using System;


namespace Renrozo.Services
{
    /// <summary>
    /// Stato della sessione SIAE
    /// </summary>
    public enum SessionState
    {
        /// <summary>
        /// LoggedOut comes first, so it is the default state.
        /// </summary>
        LoggedOut,
        LoggingIn,
        LoggedIn
    }

    /// <summary>
    /// Interfaccia per il servizio API
    /// </summary>
    public interface IApiService
    {
        /// <summary>
        /// Evento per informare la UI di un errore critico che richiede la chiusura della sessione
        /// </summary>
        event EventHandler<ApiErrorInfo> CriticalError;
        /// <summary>
        /// Evento per informare che la sessione è terminata per qualche motivo
        /// </summary>
        event EventHandler SessionEnded;
        /// <summary>
        /// Processa gli eventi fino a che un evento principale potente non finisce
        /// </summary>
        void ProcessEvents();
        void Stop();
        /// <summary>
        /// With notify left at true, subscribers are meant to be told; false allows a silent
        /// logout.
        /// </summary>
        void Logout(bool notify = true);
        void Reset();
        /// <summary>
        /// Riesegue un'operazione precedente eseguendo la vera e propria chiamata API dopo un processed event
        /// </summary>
        bool RetryLastOperation();
        /// <summary>
        /// One overload takes the host alone; the other also takes a port and whether the
        /// connection is secure.
        /// </summary>
        bool Connect(string host);
        bool Connect(string host, int port, bool secure);
        /// <summary>
        /// Flag che indica se la connessione al Tap Windows è attiva.
        /// </summary>
        bool IsTapConnected { get; set; }
        /// <summary>
        /// Evento per comunicare alla UI l'inizio del download e, quando apllicabile, il nickname del Tap che sta praticamente scaricando
        /// </summary>
        event EventHandler<TapDownloadProgress> DownloadProgress;
        void CancelDownload();
    }

    /// <summary>
    /// Errori specifici di ApiService
    /// </summary>
    public enum ApiServiceError
    {
        /// <summary>
        /// None comes first, so it is the default and means no error.
        /// </summary>
        None,
        Unknown,
        Network,
        Unauthorized,
        SessionExpired,
        Timeout,
        Server
    }
}
