// Stand-in for the BASS audio library (Un4seen.Bass and its add-ons): the members the program
// calls, over the channels in Channels.cs; tags through TagLibSharp. ASIO, a Windows driver, reports no devices.
using System.Runtime.InteropServices;

namespace Un4seen.Bass
{
    [Flags]
    public enum BASSFlag { BASS_DEFAULT = 0, BASS_RECORD_PAUSE = 0x8000, BASS_MIXER_END = 0x10000, BASS_STREAM_DECODE = 0x200000 }

    public enum BASSMode { BASS_POS_BYTE = 0 }

    public enum BASSActive { BASS_ACTIVE_STOPPED, BASS_ACTIVE_PLAYING, BASS_ACTIVE_STALLED, BASS_ACTIVE_PAUSED }

    [Flags]
    public enum BASSInit { BASS_DEVICE_DEFAULT = 0 }

    public enum BASSSync { BASS_SYNC_DEV_FAIL = 14 }

    public delegate bool RECORDPROC(int handle, IntPtr buffer, int length, IntPtr user);

    public delegate void SYNCPROC(int handle, int channel, int data, IntPtr user);

    public static class BassNet
    {
        public static void Registration(string email, string registrationKey) { }
    }

    public static class Utils
    {
        public static int LowWord32(int dword) => dword & 0xFFFF;
    }

    /// <summary>A recording device: its name and driver, enabled and default.</summary>
    public class BASS_DEVICEINFO
    {
        public string name = string.Empty;
        public string driver = string.Empty;
        public BASSDeviceInfo flags;
        public bool IsEnabled => flags.HasFlag(BASSDeviceInfo.BASS_DEVICE_ENABLED);
        public bool IsDefault => flags.HasFlag(BASSDeviceInfo.BASS_DEVICE_DEFAULT);
        public override string ToString() => name;
    }

    [Flags]
    public enum BASSDeviceInfo
    {
        BASS_DEVICE_NONE = 0,
        BASS_DEVICE_ENABLED = 1,
        BASS_DEVICE_DEFAULT = 2,
    }

    public static class Bass
    {
        private static int recordDevice = -1;

        public static int BASS_GetVersion() => 0x02041100;

        public static bool BASS_Init(int device, int freq, BASSInit flags, IntPtr win) => true;

        public static bool BASS_Stop() => true;

        public static Dictionary<int, string> BASS_PluginLoadDirectory(string dir) => new();

        public static int BASS_StreamCreateFile(string file, long offset, long length, BASSFlag flags) =>
            File.Exists(file) ? Create(File.ReadAllBytes(file)) : 0;

        public static int BASS_StreamCreateFile(IntPtr memory, long offset, long length, BASSFlag flags)
        {
            var data = new byte[length];
            Marshal.Copy(memory + (nint)offset, data, 0, (int)length);
            return Create(data);
        }

        private static int Create(byte[] data) =>
            Audio.Decode(data) is { } decoded ? new PcmStream(decoded.Pcm, decoded.Freq, decoded.Chans).Handle : 0;

        public static int BASS_StreamCreatePush(int freq, int chans, BASSFlag flags, IntPtr user) => new PushStream(freq, chans).Handle;

        public static int BASS_StreamPutData(int handle, IntPtr buffer, int length)
        {
            if (Channel.Get<PushStream>(handle) is not { } stream)
                return -1;
            var data = new short[length / 2];
            Marshal.Copy(buffer, data, 0, data.Length);
            stream.Put(data);
            return length;
        }

        public static bool BASS_StreamFree(int handle)
        {
            if (Channel.Get<Channel>(handle) is not { } channel)
                return false;
            foreach (var encoder in channel.Encoders.ToList())
                encoder.Stop();
            channel.Free();
            return true;
        }

        public static bool BASS_RecordInit(int device)
        {
            recordDevice = device;
            return true;
        }

        /// <summary>The recording devices: the one input this stand-in has (RENROZO_RECORD_WAV, else silence).</summary>
        public static BASS_DEVICEINFO[] BASS_RecordGetDeviceInfos() =>
            [new BASS_DEVICEINFO { name = "Renrozo stand-in input", driver = "stand-in", flags = BASSDeviceInfo.BASS_DEVICE_ENABLED | BASSDeviceInfo.BASS_DEVICE_DEFAULT }];

        public static bool BASS_RecordFree()
        {
            recordDevice = -1;
            return true;
        }

        public static int BASS_RecordStart(int freq, int chans, BASSFlag flags, RECORDPROC proc, IntPtr user) =>
            new RecordChannel(freq, chans == 0 ? 2 : chans, flags.HasFlag(BASSFlag.BASS_RECORD_PAUSE), proc, user).Handle;

        public static bool BASS_ChannelPlay(int handle, bool restart)
        {
            if (Channel.Get<RecordChannel>(handle) is { } record)
                record.Paused = false;
            return Channel.Get<Channel>(handle) != null;
        }

        public static bool BASS_ChannelStop(int handle)
        {
            if (Channel.Get<RecordChannel>(handle) is { } record)
                record.Paused = true;
            return Channel.Get<Channel>(handle) != null;
        }

        public static BASSActive BASS_ChannelIsActive(int handle) => Channel.Get<Channel>(handle) switch
        {
            null => BASSActive.BASS_ACTIVE_STOPPED,
            RecordChannel { Paused: true } => BASSActive.BASS_ACTIVE_PAUSED,
            { Active: true } => BASSActive.BASS_ACTIVE_PLAYING,
            _ => BASSActive.BASS_ACTIVE_STOPPED,
        };

        public static int BASS_ChannelGetData(int handle, byte[] buffer, int length)
        {
            var samples = new short[Math.Min(length, buffer.Length) / 2];
            var read = BASS_ChannelGetData(handle, samples, samples.Length * 2);
            if (read > 0)
                Buffer.BlockCopy(samples, 0, buffer, 0, read);
            return read;
        }

        public static int BASS_ChannelGetData(int handle, short[] buffer, int length)
        {
            if (Channel.Get<Channel>(handle) is not { } channel)
                return -1;
            var read = channel.Pull(buffer, Math.Min(length / 2, buffer.Length));
            return read == 0 && !channel.Active ? -1 : read * 2;
        }

        /// <summary>The peaks of the last block: left in the low word, right in the high word.</summary>
        public static int BASS_ChannelGetLevel(int handle) =>
            Channel.Get<Channel>(handle) is { } channel ? (Math.Min(channel.PeakR, 32768) << 16) | Math.Min(channel.PeakL, 32768) : -1;

        public static long BASS_ChannelGetLength(int handle, BASSMode mode) =>
            Channel.Get<Channel>(handle) is { } channel ? channel.LengthSamples * 2 : -1;

        public static bool BASS_ChannelSetPosition(int handle, long pos)
        {
            if (Channel.Get<Channel>(handle) is not { } channel)
                return false;
            channel.Seek(pos / 2 / channel.Chans * channel.Chans);
            return true;
        }

        public static long BASS_ChannelSeconds2Bytes(int handle, double pos) =>
            Channel.Get<Channel>(handle) is { } channel ? (long)(pos * channel.Freq) * channel.Chans * 2 : -1;

        public static double BASS_ChannelBytes2Seconds(int handle, long pos) =>
            Channel.Get<Channel>(handle) is { } channel ? (double)pos / (channel.Freq * channel.Chans * 2) : -1;

        /// <summary>The stand-in's devices do not fail, so the sync never fires.</summary>
        public static int BASS_ChannelSetSync(int handle, BASSSync type, long param, SYNCPROC proc, IntPtr user) =>
            Channel.Get<Channel>(handle) != null ? Channel.Register(proc) : 0;

        public static bool BASS_ChannelRemoveSync(int handle, int sync)
        {
            Channel.Unregister(sync);
            return true;
        }
    }
}

namespace Un4seen.Bass.AddOn.Enc
{
    [Flags]
    public enum BASSEncode { BASS_ENCODE_DEFAULT = 0, BASS_ENCODE_AUTOFREE = 0x40000 }

    public delegate void ENCODEPROCEX(int handle, int channel, IntPtr buffer, int length, long offset, IntPtr user);

    public static class BassEnc
    {
        public static int BASS_Encode_GetVersion() => 0x02041100;

        public static bool BASS_Encode_Stop(int handle) => BASS_Encode_StopEx(handle, false);

        public static bool BASS_Encode_StopEx(int handle, bool queue)
        {
            if (Channel.Get<Encoder>(handle) is not { } encoder)
                return false;
            encoder.Stop();
            return true;
        }
    }
}

namespace Un4seen.Bass.AddOn.EncMp3
{
    using Un4seen.Bass.AddOn.Enc;

    public static class BassEnc_Mp3
    {
        public static int BASS_Encode_MP3_GetVersion() => 0x02041100;

        public static int BASS_Encode_MP3_Start(int handle, string options, BASSEncode flags, ENCODEPROCEX proc, IntPtr user) =>
            Channel.Get<Channel>(handle) is { } channel ? new Encoder(channel, proc, user, null).Handle : 0;

        public static int BASS_Encode_MP3_StartFile(int handle, string options, BASSEncode flags, string filename) =>
            Channel.Get<Channel>(handle) is { } channel ? new Encoder(channel, null, IntPtr.Zero, filename).Handle : 0;
    }
}

namespace Un4seen.Bass.AddOn.Mix
{
    public static class BassMix
    {
        public static int BASS_Mixer_GetVersion() => 0x02041100;

        public static int BASS_Mixer_StreamCreate(int freq, int chans, BASSFlag flags) =>
            new MixerStream(freq, chans, flags.HasFlag(BASSFlag.BASS_MIXER_END)).Handle;

        public static bool BASS_Mixer_StreamAddChannel(int handle, int channel, BASSFlag flags)
        {
            if (Channel.Get<MixerStream>(handle) is not { } mixer || Channel.Get<Channel>(channel) is not { } source)
                return false;
            mixer.Source = source;
            return true;
        }
    }
}

namespace Un4seen.Bass.Misc
{
    /// <summary>Peak and average level, in dBV, of the blocks a channel plays.</summary>
    public sealed class DSP_PeakLevelMeter : IDisposable
    {
        private readonly Channel channel;

        public DSP_PeakLevelMeter(int channel, int priority) => this.channel = Channel.Get<Channel>(channel);

        public bool CalcRMS { get; set; }

        public double LevelL_dBV { get; private set; } = -90;

        public double LevelR_dBV { get; private set; } = -90;

        public double AVG_dBV { get; private set; } = -90;

        public void Start()
        {
            if (channel != null)
                channel.Delivered += Measure;
        }

        public void Stop()
        {
            if (channel != null)
                channel.Delivered -= Measure;
        }

        public void Dispose() => Stop();

        private void Measure(short[] pcm, int count)
        {
            int chans = channel.Chans, peakL = 0, peakR = 0;
            double sum = 0;
            for (var i = 0; i < count; i++)
            {
                int v = Math.Abs((int)pcm[i]);
                if (chans == 1 || i % 2 == 0) peakL = Math.Max(peakL, v); else peakR = Math.Max(peakR, v);
                sum += (double)pcm[i] * pcm[i];
            }
            static double DbV(double level) => Math.Max(-90, 20 * Math.Log10(Math.Max(level, 1e-9) / 32768));
            LevelL_dBV = DbV(peakL);
            LevelR_dBV = DbV(chans == 1 ? peakL : peakR);
            AVG_dBV = CalcRMS ? DbV(Math.Sqrt(sum / Math.Max(1, count))) : (LevelL_dBV + LevelR_dBV) / 2;
        }
    }
}

namespace Un4seen.BassAsio
{
    public enum BASSASIOInit { BASS_ASIO_DEFAULT = 0, BASS_ASIO_THREAD = 1 }

    public enum BASSASIOFormat { BASS_ASIO_FORMAT_16BIT = 16 }

    public enum BASSASIONotify { BASS_ASIO_NOTIFY_RATE = 1, BASS_ASIO_NOTIFY_RESET = 2 }

    public delegate int ASIOPROC(bool input, int channel, IntPtr buffer, int length, IntPtr user);

    public delegate void ASIONOTIFYPROC(BASSASIONotify notify, IntPtr user);

    /// <summary>ASIO is a Windows driver: there are no devices, so nothing starts.</summary>
    public static class BassAsio
    {
        public static int BASS_ASIO_GetVersion() => 0x01040000;
        public static bool BASS_ASIO_Init(int device, BASSASIOInit flags) => false;
        public static bool BASS_ASIO_Free() => false;
        public static bool BASS_ASIO_SetDevice(int device) => false;
        public static bool BASS_ASIO_ChannelEnable(bool input, int channel, ASIOPROC proc, IntPtr user) => false;
        public static bool BASS_ASIO_ChannelSetFormat(bool input, int channel, BASSASIOFormat format) => false;
        public static bool BASS_ASIO_ChannelJoin(bool input, int channel, int channel2) => false;
        public static bool BASS_ASIO_SetNotify(ASIONOTIFYPROC proc, IntPtr user) => false;
        public static bool BASS_ASIO_Start(int buflen) => false;
        public static bool BASS_ASIO_Stop() => false;
    }
}

namespace Un4seen.Bass.AddOn.Tags
{
    /// <summary>The tags of a file, as TagLibSharp reads them.</summary>
    public class TAG_INFO
    {
        public string title = string.Empty;
        public string artist = string.Empty;
        public string albumartist = string.Empty;
        public string composer = string.Empty;
        public string lyricist = string.Empty;
    }

    public static class BassTags
    {
        /// <summary>Null when the file can't be read; empty fields where it has no tags.</summary>
        public static TAG_INFO BASS_TAG_GetFromFile(string file)
        {
            try
            {
                using var media = TagLib.File.Create(file);
                var tag = media.Tag;
                return new TAG_INFO
                {
                    title = tag.Title ?? string.Empty,
                    artist = tag.JoinedPerformers ?? string.Empty,
                    albumartist = tag.JoinedAlbumArtists ?? string.Empty,
                    composer = tag.JoinedComposers ?? string.Empty,
                    lyricist = (media.GetTag(TagLib.TagTypes.Id3v2) as TagLib.Id3v2.Tag)?.GetTextAsString("TEXT") ?? string.Empty,
                };
            }
            catch
            {
                return null;
            }
        }
    }
}
