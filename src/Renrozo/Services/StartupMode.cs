namespace Renrozo.Services
{
    /// <summary>
    /// Tipo di avvio dell'applicazione.
    /// </summary>
    public enum StartupMode
    {
        Unknown,
        Mobile,
        Host
    }
}
