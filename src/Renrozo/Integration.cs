namespace Renrozo.Interfaces
{
    /// <summary>
    /// The capture engine (AudioEngine): live snippets for recognition, the recording to file and
    /// the level meter. The program uses the engine itself.
    /// </summary>
    public interface IAudioEngine
    {
    }
}

namespace Renrozo.Integration
{
    /// <summary>
    /// One live snippet of the captured audio.
    /// </summary>
    public class LiveInfoEventArgs : EventArgs
    {
        public byte[] Audio { get; private set; } = [];

        public void Init(byte[] audio) => Audio = audio;
    }

    /// <summary>
    /// The level of the captured audio, in dBV: the average of both sides and the left one.
    /// </summary>
    public class LevelUpdateEventArgs(double average, double left) : EventArgs
    {
        public double Average { get; } = average;
        public double Left { get; } = left;
    }

    /// <summary>
    /// The capture device chosen in the settings: its index, its kind (ASIO or not) and, for ASIO,
    /// its channels.
    /// </summary>
    public static class RealTime
    {
        public static int TargetDeviceIndex { get; set; } = 0;
        public static string ServiceType { get; set; } = string.Empty;
        public static Renrozo.Audio.AsioChannelSelection? TargetChannel { get; set; }
    }
}

namespace Renrozo.Audio
{
    /// <summary>
    /// ASIO input or output channels: the first and, when two are joined, the second (else -1).
    /// </summary>
    public class AsioChannelSelection
    {
        public bool IsInput() => ISINPUTCHANNEL;
        public int FirstChannel() => CHANNELNUM;
        public int SecondChannel() => CHANNELNUM2;

        public bool ISINPUTCHANNEL { get; set; }
        public int CHANNELNUM { get; set; }
        public int CHANNELNUM2 { get; set; } = -1;
    }

    public class VolumeEventArgs(double averageVolume) : EventArgs
    {
        public double AverageVolume { get; } = averageVolume;
    }

    /// <summary>
    /// The level of the capture while listening (the engine's LevelUpdateEvent), for the volume
    /// warning.
    /// </summary>
    public static class VolumeMonitor
    {
        public static event EventHandler<VolumeEventArgs>? VolumeChanged;

        public static void Report(object? sender, Renrozo.Integration.LevelUpdateEventArgs e) => VolumeChanged?.Invoke(sender, new VolumeEventArgs(e.Average));
    }
}

namespace Renrozo
{
    /// <summary>
    /// The capture engine's hidden strings: tokens where nothing shows their value, else the value
    /// their callers need (date formats, the file extension, the ASIO kind).
    /// </summary>
    internal static class staticstrings
    {
        public static string BassNetRegKey() => "staticstringsBassNetRegKey";
        public static string companyname() => "staticstringscompanyname";
        public static string platformdepdir() => "runtimes";
        public static string platformdeparm64linux() => "linux-arm64";
        public static string platformdep64linux() => "linux-x64";
        public static string platformdepmacos() => "osx";
        public static string platformdeparm64windows() => "win-arm64";
        public static string platformdep64windows() => "win-x64";
        public static string libdir() => "native";
        public static string IsAsioType() => "ASIO";
        public static string quoteWrappedEmpty() => "\"\"";
        public static string isoDateFile() => "yyyy-MM-dd_HH-mm-ss";
        public static string mp3ext() => ".mp3";
        public static string dateToYearMonth() => "yyyy-MM";
        public static string irelandCBR128() => Renrozo.Core.Mashing.AudioSampler.LameStereoCbr128;
    }
}
