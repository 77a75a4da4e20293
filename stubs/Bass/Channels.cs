// Stand-in for the BASS audio library (Un4seen): the channels behind the handles. File streams
// decode WAV (also the WAV chunks the encoders below write) and MP3 (NLayer) to 16-bit PCM; the
// recording device plays the WAV file named by RENROZO_RECORD_WAV in a loop, in real time, else
// silence; a mixer converts a source to its own rate and channels; encoders write what they are
// fed, each block as a WAV chunk, since no MP3 encoder is at hand.
using System.Runtime.InteropServices;
using Un4seen.Bass.AddOn.Enc;

namespace Un4seen.Bass;

internal abstract class Channel
{
    private static int lastHandle;
    private static readonly Dictionary<int, object> handles = new();

    public readonly int Handle;
    public int Freq;
    public int Chans;
    public readonly List<Encoder> Encoders = new();
    public event Action<short[], int> Delivered;
    public int PeakL, PeakR;

    protected Channel(int freq, int chans)
    {
        Freq = freq;
        Chans = chans;
        Handle = Register(this);
    }

    public static int Register(object item)
    {
        lock (handles)
        {
            handles[++lastHandle] = item;
            return lastHandle;
        }
    }

    public static T Get<T>(int handle) where T : class
    {
        lock (handles)
            return handles.TryGetValue(handle, out var item) ? item as T : null;
    }

    public static void Unregister(int handle)
    {
        lock (handles)
            handles.Remove(handle);
    }

    /// <summary>Reads up to count interleaved samples; 0 once the channel has ended.</summary>
    public abstract int Read(short[] buffer, int count);

    public virtual bool Active => true;

    public virtual long LengthSamples => 0;

    public virtual void Seek(long sample) { }

    public virtual void Free() => Unregister(Handle);

    /// <summary>Reads and hands the block on to the level, the meters and the encoders.</summary>
    public int Pull(short[] buffer, int count)
    {
        var read = Read(buffer, count);
        Deliver(buffer, read);
        return read;
    }

    protected void Deliver(short[] buffer, int count)
    {
        int l = 0, r = 0;
        for (var i = 0; i < count; i++)
        {
            var v = Math.Abs((int)buffer[i]);
            if (Chans == 1 || i % 2 == 0) l = Math.Max(l, v); else r = Math.Max(r, v);
        }
        PeakL = l;
        PeakR = Chans == 1 ? l : r;
        if (count == 0)
            return;
        Delivered?.Invoke(buffer, count);
        lock (Encoders)
            foreach (var encoder in Encoders.ToList())
                encoder.Feed(buffer, count);
    }
}

internal class PcmStream : Channel
{
    private readonly short[] pcm;
    private long position;

    public PcmStream(short[] pcm, int freq, int chans) : base(freq, chans) => this.pcm = pcm;

    public override long LengthSamples => pcm.Length;

    public override bool Active => position < pcm.Length;

    public override void Seek(long sample) => position = Math.Clamp(sample, 0, pcm.Length);

    public override int Read(short[] buffer, int count)
    {
        var n = (int)Math.Min(count, pcm.Length - position);
        Array.Copy(pcm, position, buffer, 0, n);
        position += n;
        return n;
    }
}

/// <summary>A source converted to another rate and number of channels.</summary>
internal class MixerStream : Channel
{
    public Channel Source;
    private readonly bool endWithSource;
    private short[] pending = Array.Empty<short>();
    private int pendingOffset;

    public MixerStream(int freq, int chans, bool endWithSource) : base(freq, chans) => this.endWithSource = endWithSource;

    public override bool Active => Source == null ? !endWithSource : pendingOffset < pending.Length || Source.Active || !endWithSource;

    public override int Read(short[] buffer, int count)
    {
        var n = 0;
        while (n < count && Source != null)
        {
            if (pendingOffset >= pending.Length)
            {
                var block = new short[Source.Freq * Source.Chans / 10];
                var read = Source.Pull(block, block.Length);
                if (read == 0)
                    break;
                pending = Audio.Convert(block.AsSpan(0, read).ToArray(), Source.Freq, Source.Chans, Freq, Chans);
                pendingOffset = 0;
            }
            var take = Math.Min(count - n, pending.Length - pendingOffset);
            Array.Copy(pending, pendingOffset, buffer, n, take);
            pendingOffset += take;
            n += take;
        }
        // Whatever endWithSource says, reading comes up short, and gives 0, once the source yields
        // nothing; in BASS a mixer made without BASS_MIXER_END keeps producing silence.
        return n;
    }
}

/// <summary>The recording device: a WAV file played in a loop in real time, or silence.</summary>
internal class RecordChannel : Channel
{
    private readonly short[] source;
    private readonly RECORDPROC proc;
    private readonly IntPtr user;
    private long sourcePosition;
    private volatile bool paused;
    private volatile bool freed;
    private readonly Thread thread;

    public RecordChannel(int freq, int chans, bool paused, RECORDPROC proc, IntPtr user) : base(freq, chans)
    {
        this.proc = proc;
        this.user = user;
        this.paused = paused;
        var path = Environment.GetEnvironmentVariable("RENROZO_RECORD_WAV");
        if (!string.IsNullOrEmpty(path) && File.Exists(path) && Audio.Decode(File.ReadAllBytes(path)) is { } decoded)
            source = Audio.Convert(decoded.Pcm, decoded.Freq, decoded.Chans, freq, chans);
        thread = new Thread(Run) { IsBackground = true };
        thread.Start();
    }

    public bool Paused { get => paused; set => paused = value; }

    public override bool Active => !freed && !paused;

    public override int Read(short[] buffer, int count)
    {
        for (var i = 0; i < count; i++)
        {
            buffer[i] = source == null || source.Length == 0 ? (short)0 : source[sourcePosition];
            if (source != null && source.Length > 0)
                sourcePosition = (sourcePosition + 1) % source.Length;
        }
        return count;
    }

    private void Run()
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        long sent = 0;
        while (!freed)
        {
            Thread.Sleep(20);
            var due = (long)(clock.Elapsed.TotalSeconds * Freq) * Chans;
            if (paused)
            {
                sent = due;
                continue;
            }
            var count = (int)(due - sent);
            if (count <= 0)
                continue;
            count -= count % Chans;
            var block = new short[count];
            Pull(block, count);
            sent += count;
            if (proc != null)
            {
                var handle = GCHandle.Alloc(block, GCHandleType.Pinned);
                // The callback's result is not looked at, so it cannot end the recording here,
                // whereas in BASS a RECORDPROC that returns false stops it.
                try { proc(Handle, handle.AddrOfPinnedObject(), count * 2, user); }
                finally { handle.Free(); }
            }
        }
    }

    public override void Free()
    {
        freed = true;
        base.Free();
    }
}

/// <summary>A stream the caller pushes samples into.</summary>
internal class PushStream : Channel
{
    private readonly Queue<short> queue = new();

    public PushStream(int freq, int chans) : base(freq, chans) { }

    public void Put(short[] data)
    {
        lock (queue)
            foreach (var s in data)
                queue.Enqueue(s);
    }

    public override int Read(short[] buffer, int count)
    {
        lock (queue)
        {
            var n = Math.Min(count, queue.Count);
            for (var i = 0; i < n; i++)
                buffer[i] = queue.Dequeue();
            return n;
        }
    }
}

/// <summary>An encoder on a channel: each block it is fed is written as one WAV chunk.</summary>
internal class Encoder
{
    public readonly int Handle;
    private readonly Channel channel;
    private readonly ENCODEPROCEX proc;
    private readonly IntPtr user;
    private readonly Stream file;
    private long written;

    public Encoder(Channel channel, ENCODEPROCEX proc, IntPtr user, string path)
    {
        this.channel = channel;
        this.proc = proc;
        this.user = user;
        if (path != null)
            file = File.Create(path);
        Handle = Channel.Register(this);
        lock (channel.Encoders)
            channel.Encoders.Add(this);
    }

    public void Feed(short[] pcm, int count)
    {
        var chunk = Audio.Wav(pcm.AsSpan(0, count).ToArray(), channel.Freq, channel.Chans);
        file?.Write(chunk);
        if (proc != null)
        {
            var handle = GCHandle.Alloc(chunk, GCHandleType.Pinned);
            try { proc(Handle, channel.Handle, handle.AddrOfPinnedObject(), chunk.Length, written, user); }
            finally { handle.Free(); }
        }
        written += chunk.Length;
    }

    public void Stop()
    {
        lock (channel.Encoders)
            channel.Encoders.Remove(this);
        file?.Dispose();
        Channel.Unregister(Handle);
    }
}

/// <summary>Decoding, conversion and the WAV chunks the encoders write.</summary>
internal static class Audio
{
    public record Decoded(short[] Pcm, int Freq, int Chans);

    public static Decoded Decode(byte[] data)
    {
        try
        {
            // Only WAV and MP3 are told apart here, and any data that does not open with RIFF is
            // tried as MP3; BASS itself also reads OGG and AIFF.
            return data.Length >= 12 && data[0] == 'R' && data[1] == 'I' && data[2] == 'F' && data[3] == 'F' ? DecodeWav(data) : DecodeMp3(data);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>One or more RIFF/WAVE chunks of 16-bit PCM, their samples joined.</summary>
    private static Decoded DecodeWav(byte[] data)
    {
        var samples = new List<short>();
        int freq = 0, chans = 0;
        var offset = 0;
        while (offset + 12 <= data.Length && BitConverter.ToInt32(data, offset) == 0x46464952)
        {
            var riffEnd = (long)offset + 8 + BitConverter.ToUInt32(data, offset + 4);
            var p = offset + 12;
            while (p + 8 <= data.Length && p < riffEnd)
            {
                var id = System.Text.Encoding.ASCII.GetString(data, p, 4);
                var size = BitConverter.ToUInt32(data, p + 4);
                var end = (int)Math.Min(data.Length, (long)p + 8 + size);
                if (id == "fmt ")
                {
                    chans = BitConverter.ToInt16(data, p + 10);
                    freq = BitConverter.ToInt32(data, p + 12);
                    // WAV data of any other sample width is refused here, whereas BASS also plays
                    // 8-, 24- and 32-bit and floating-point WAV.
                    if (BitConverter.ToInt16(data, p + 22) != 16)
                        return null;
                }
                else if (id == "data")
                {
                    for (var i = p + 8; i + 1 < end; i += 2)
                        samples.Add(BitConverter.ToInt16(data, i));
                }
                p = end + (int)(size & 1);
            }
            offset = (int)Math.Min(data.Length, riffEnd);
        }
        return freq > 0 && chans > 0 ? new Decoded(samples.ToArray(), freq, chans) : null;
    }

    private static Decoded DecodeMp3(byte[] data)
    {
        using var mpeg = new NLayer.MpegFile(new MemoryStream(data));
        var samples = new List<short>();
        var buffer = new float[8192];
        int read;
        while ((read = mpeg.ReadSamples(buffer, 0, buffer.Length)) > 0)
            for (var i = 0; i < read; i++)
                samples.Add((short)Math.Clamp(buffer[i] * 32767f, short.MinValue, short.MaxValue));
        return samples.Count > 0 ? new Decoded(samples.ToArray(), mpeg.SampleRate, mpeg.Channels) : null;
    }

    /// <summary>Linear resampling, and mono folded or doubled to the wanted channels.</summary>
    public static short[] Convert(short[] pcm, int freq, int chans, int toFreq, int toChans)
    {
        var frames = pcm.Length / chans;
        var outFrames = (int)((long)frames * toFreq / freq);
        var result = new short[outFrames * toChans];
        for (var f = 0; f < outFrames; f++)
        {
            var at = (double)f * freq / toFreq;
            var i0 = Math.Min((int)at, frames - 1);
            var i1 = Math.Min(i0 + 1, frames - 1);
            var t = at - i0;
            for (var c = 0; c < toChans; c++)
            {
                double Sample(int frame) => toChans == chans ? pcm[frame * chans + c]
                    : toChans == 1 ? Enumerable.Range(0, chans).Average(k => (double)pcm[frame * chans + k])
                    : pcm[frame * chans + Math.Min(c, chans - 1)];
                result[f * toChans + c] = (short)Math.Round(Sample(i0) * (1 - t) + Sample(i1) * t);
            }
        }
        return result;
    }

    public static byte[] Wav(short[] pcm, int freq, int chans)
    {
        var stream = new MemoryStream();
        var w = new BinaryWriter(stream);
        w.Write("RIFF"u8); w.Write(36 + pcm.Length * 2); w.Write("WAVE"u8);
        w.Write("fmt "u8); w.Write(16); w.Write((short)1); w.Write((short)chans); w.Write(freq);
        w.Write(freq * chans * 2); w.Write((short)(chans * 2)); w.Write((short)16);
        w.Write("data"u8); w.Write(pcm.Length * 2);
        foreach (var s in pcm) w.Write(s);
        return stream.ToArray();
    }
}
