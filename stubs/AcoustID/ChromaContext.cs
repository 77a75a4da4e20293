// Stand-in for AcoustID.ChromaContext: a fingerprint computed from the PCM it is given. Each frame
// of 4096 samples gives one 32-bit word, bit i set when band i+1 of the frame holds more energy
// than band i; the words are returned base64-encoded.
namespace AcoustID;

public class ChromaContext
{
    private const int FrameLength = 4096;
    private const int Bands = 33;
    private readonly List<short> pcm = new();
    private string fingerprint = string.Empty;
    private int channels = 1;

    public void Start(int sampleRate, int numChannels)
    {
        channels = Math.Max(1, numChannels);
        pcm.Clear();
        fingerprint = string.Empty;
    }

    public void Consume(short[] input, int length)
    {
        // Interleaved channels are folded to mono.
        for (var i = 0; i + channels <= Math.Min(length, input.Length); i += channels)
        {
            var sum = 0;
            for (var c = 0; c < channels; c++)
                sum += input[i + c];
            pcm.Add((short)(sum / channels));
        }
    }

    public void Finish()
    {
        var words = new List<byte>();
        for (var start = 0; start + FrameLength <= pcm.Count; start += FrameLength)
        {
            var energy = new double[Bands];
            var bandLength = FrameLength / Bands;
            for (var b = 0; b < Bands; b++)
            {
                // Energy of the sample-to-sample differences stands for the band's content.
                for (var i = start + b * bandLength + 1; i < start + (b + 1) * bandLength; i++)
                {
                    double d = pcm[i] - pcm[i - 1];
                    energy[b] += d * d + (double)pcm[i] * pcm[i];
                }
            }
            uint word = 0;
            for (var b = 0; b < 32; b++)
                if (energy[b + 1] > energy[b])
                    word |= 1u << b;
            words.AddRange(BitConverter.GetBytes(word));
        }
        fingerprint = Convert.ToBase64String(words.ToArray());
    }

    public string GetFingerprint() => fingerprint;
}
