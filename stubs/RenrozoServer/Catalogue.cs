// The stand-in backend's recognition: audio sent by the program is matched against the reference
// audio files of the catalogue folder (data/catalogue, or RENROZO_STUB_CATALOGUE), whose title,
// artist and composer come from their tags. Both sides are decoded and brought to 11025 Hz mono
// through the BASS stand-in; each frame is reduced to its loudest frequency band, and a snippet is
// recognised when, at its best offset in a reference (read in a loop), most of its sounding frames
// agree. The composer search looks a title and an artist up in the same tags.
using System.Numerics;
using System.Runtime.InteropServices;
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Mix;
using Un4seen.Bass.AddOn.Tags;

namespace RenrozoServer;

public record CatalogueTrack(string TrackTitle, string TrackArtist, string TrackCompositor, int[] Bands);

public class Catalogue
{
    private const int Rate = 11025;
    private const int Frame = 1024;
    private const int Hop = 512;
    private const int BandCount = 24;
    private const double Agreement = 0.7;
    private readonly string folder;

    public Catalogue(string folder) => this.folder = folder;

    private readonly System.Collections.Concurrent.ConcurrentDictionary<string, (DateTime Written, CatalogueTrack? Track)> read = new();

    /// <summary>
    /// The catalogue's tracks; the folder is looked at each time so that files added later count,
    /// and a file is read again only when it changed.
    /// </summary>
    public List<CatalogueTrack> Tracks() =>
        !Directory.Exists(folder) ? new() : Directory.EnumerateFiles(folder)
            .Where(f => f.EndsWith(".wav", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase))
            .Select(f => read.TryGetValue(f, out var known) && known.Written == File.GetLastWriteTimeUtc(f)
                ? known.Track
                : (read[f] = (File.GetLastWriteTimeUtc(f), Read(f))).Track)
            .OfType<CatalogueTrack>().ToList();

    private static CatalogueTrack? Read(string file) =>
        BassTags.BASS_TAG_GetFromFile(file) is { } tags && Bands(File.ReadAllBytes(file)) is { } bands
            ? new CatalogueTrack(tags.title, tags.artist, tags.composer, bands)
            : null;

    /// <summary>The composer of the catalogue's song with this title and artist; empty when none.</summary>
    public string Composer(string? title, string? artist) =>
        (!Directory.Exists(folder) ? [] : Directory.EnumerateFiles(folder))
            .Select(BassTags.BASS_TAG_GetFromFile).Where(t => t != null)
            .FirstOrDefault(t => string.Equals(t.title, title?.Trim(), StringComparison.OrdinalIgnoreCase)
                                 && string.Equals(t.artist, artist?.Trim(), StringComparison.OrdinalIgnoreCase))?.composer ?? string.Empty;

    public CatalogueTrack? Recognize(byte[] audio)
    {
        var bands = Bands(audio);
        if (bands == null || bands.Count(b => b >= 0) < 20)
            return null;
        return Tracks().Select(t => (track: t, score: Score(bands, t.Bands))).Where(m => m.score >= Agreement)
            .OrderByDescending(m => m.score).Select(m => m.track).FirstOrDefault();
    }

    /// <summary>The best share of the snippet's sounding frames that agree with the reference.</summary>
    private static double Score(int[] snippet, int[] reference)
    {
        var best = 0.0;
        for (var offset = 0; offset < reference.Length; offset++)
        {
            int compared = 0, agreed = 0;
            for (var i = 0; i < snippet.Length; i++)
            {
                var r = reference[(offset + i) % reference.Length];
                if (snippet[i] < 0 || r < 0)
                    continue;
                compared++;
                if (snippet[i] == r)
                    agreed++;
            }
            if (compared >= 20)
                best = Math.Max(best, (double)agreed / compared);
        }
        return best;
    }

    /// <summary>The loudest band of each frame, or -1 for a quiet frame; null for audio that can't be decoded.</summary>
    public static int[]? Bands(byte[] audio)
    {
        var pcm = Decode(audio);
        if (pcm == null)
            return null;
        var bands = new List<int>();
        for (var start = 0; start + Frame <= pcm.Length; start += Hop)
        {
            var frame = new Complex[Frame];
            double energy = 0;
            for (var i = 0; i < Frame; i++)
            {
                var window = 0.5 - 0.5 * Math.Cos(2 * Math.PI * i / (Frame - 1));
                frame[i] = pcm[start + i] * window;
                energy += (double)pcm[start + i] * pcm[start + i];
            }
            if (Math.Sqrt(energy / Frame) < 100)
            {
                bands.Add(-1);
                continue;
            }
            Fft(frame);
            var power = new double[BandCount];
            for (var bin = 1; bin < Frame / 2; bin++)
            {
                // Bands spaced on a logarithmic scale from the lowest bin up to half the rate.
                var band = (int)(Math.Log2(bin) / Math.Log2(Frame / 2) * BandCount);
                power[Math.Min(band, BandCount - 1)] += frame[bin].Magnitude * frame[bin].Magnitude;
            }
            bands.Add(Array.IndexOf(power, power.Max()));
        }
        return bands.ToArray();
    }

    private static short[]? Decode(byte[] audio)
    {
        var pinned = GCHandle.Alloc(audio, GCHandleType.Pinned);
        try
        {
            var stream = Bass.BASS_StreamCreateFile(pinned.AddrOfPinnedObject(), 0, audio.Length, BASSFlag.BASS_STREAM_DECODE);
            if (stream == 0)
                return null;
            var mixer = BassMix.BASS_Mixer_StreamCreate(Rate, 1, BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_MIXER_END);
            BassMix.BASS_Mixer_StreamAddChannel(mixer, stream, BASSFlag.BASS_DEFAULT);
            var pcm = new List<short>();
            var buffer = new short[Rate];
            int read;
            while ((read = Bass.BASS_ChannelGetData(mixer, buffer, buffer.Length * 2)) > 0)
                pcm.AddRange(buffer.Take(read / 2));
            Bass.BASS_StreamFree(mixer);
            Bass.BASS_StreamFree(stream);
            return pcm.ToArray();
        }
        finally
        {
            pinned.Free();
        }
    }

    private static void Fft(Complex[] data)
    {
        var n = data.Length;
        for (int i = 1, j = 0; i < n; i++)
        {
            var bit = n >> 1;
            for (; (j & bit) != 0; bit >>= 1)
                j ^= bit;
            j ^= bit;
            if (i < j)
                (data[i], data[j]) = (data[j], data[i]);
        }
        for (var length = 2; length <= n; length <<= 1)
        {
            var angle = -2 * Math.PI / length;
            for (var i = 0; i < n; i += length)
                for (var k = 0; k < length / 2; k++)
                {
                    var w = Complex.FromPolarCoordinates(1, angle * k);
                    var u = data[i + k];
                    var v = data[i + k + length / 2] * w;
                    data[i + k] = u + v;
                    data[i + k + length / 2] = u - v;
                }
        }
    }
}
