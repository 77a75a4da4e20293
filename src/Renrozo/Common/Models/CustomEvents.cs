/*
 * Immutable event payloads: each class copies its constructor arguments into readonly fields and
 * exposes them through getter-only properties, so handlers read the values exactly as the raiser
 * passed them.
 */
namespace Renrozo.Common.Models;

/// <summary>
///     Event arguments for playback progress/length updates.
/// </summary>
public class BassPlaybackPositionChangedEventArgs : EventArgs
{
    private readonly double _lengthSeconds;
    private readonly double _progressSeconds;

    /// <summary>
    /// Both values are stored without checks, so a progress larger than the length, or a negative
    /// value, reaches handlers unchanged.
    /// </summary>
    public BassPlaybackPositionChangedEventArgs(double progressSeconds, double lengthSeconds)
    {
        _progressSeconds = progressSeconds;
        _lengthSeconds = lengthSeconds;
    }

    public double ProgressSeconds => _progressSeconds;

    public double LengthSeconds => _lengthSeconds;
}

public class NotificationEventArgs : EventArgs
{
    private readonly string _title;
    private readonly string _message;

    public NotificationEventArgs(string title, string message)
    {
        _title = title;
        _message = message;
    }

    public string Title => _title;

    public string Message => _message;
}
