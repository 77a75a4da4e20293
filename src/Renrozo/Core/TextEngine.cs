namespace Renrozo.Core;

/// <summary>
/// The options of the text engine: whether it writes in upper case and the range of lengths it
/// accepts.
/// </summary>
public record EngineOptions(bool UpperCase, int RangeMin, int RangeMax)
{
    public static readonly EngineOptions Default = new(false, 0, 0);
}

/// <summary>
/// The engine the settings configure: its mode and options, and the handlers told of each change.
/// </summary>
public static class TextEngine
{
    private static event Action<string>? Changed;

    public static string Mode { get; private set; } = string.Empty;

    public static EngineOptions? Options { get; set; }

    public static void Subscribe(Action<string> handler)
    {
        Changed -= handler;
        Changed += handler;
    }

    public static void Configure(string mode)
    {
        Mode = mode ?? string.Empty;
        Changed?.Invoke(Mode);
    }

    public static void ApplyDefaults()
    {
        Options = EngineOptions.Default;
        Changed?.Invoke(Mode);
    }

    public static void Reset()
    {
        Mode = string.Empty;
        Options = null;
        Changed?.Invoke(Mode);
    }
}
