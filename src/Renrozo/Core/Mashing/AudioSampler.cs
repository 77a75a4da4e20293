/*
 * Cuts audio files into short MP3-encoded samples and Chromaprint fingerprints, using BASS decode
 * streams. GetSamplesAsync picks the route by track length: tracks from 14 s up to
 * LongTrackThreshold get random 14-second samples, plus a fingerprint when the track is 120–360 s
 * long, and MergeFingerprints pairs the two kinds. Longer tracks are cut into consecutive
 * 14-second slices that stream out one at a time. Encoding attaches an MP3 encoder to the decode
 * channel, and its callback OnEncoded appends output to the shared encodedBuffer, which each read
 * clears first and copies afterwards. Interleaving two sampling calls on one instance would
 * therefore mix their bytes. Static helpers measure durations and detect silence.
 */
namespace Renrozo.Core.Mashing {
    using System;
    using System.Buffers;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;
    using AcoustID;
    using Un4seen.Bass.AddOn.Enc;
    using Un4seen.Bass.AddOn.EncMp3;
    using Un4seen.Bass.AddOn.Mix;
    using Un4seen.Bass;
    using AudioSample = global::Models.AudioSample;
    using AudioTrack = global::Models.AudioFile;

public class AudioSampler {
        public const string LameStereoCbr128 = "lame -m s -a --alt-preset cbr 128";
        public const string LameCbr320 = "lame --alt-preset cbr 320";
        /// <summary>
        /// In seconds (9 minutes). Tracks at or above it are sliced instead of sampled, and
        /// GetTotalDuration counts them at their real length.
        /// </summary>
        private const int LongTrackThreshold = 540;
        /// <summary>
        /// SampleTrack fingerprints a track only when its duration lies in this range, both ends
        /// inclusive.
        /// </summary>
        private const int MinFingerprintLength = 120;
        private const int MaxFingerprintLength = 360; 
        private readonly MemoryStream encodedBuffer = new();
        /// <summary>
        /// Held in a field so the delegate stays reachable while native BASS keeps a pointer to it.
        /// </summary>
        private ENCODEPROCEX encodeProc;

        /// <summary>
        /// Returns whole seconds, truncated, or -1 for null input or data BASS cannot open. The
        /// array stays pinned until after the stream is freed, because BASS reads straight from its
        /// address.
        /// </summary>
        public static int GetDuration(byte[] data) {
            int result = -1;
            if (data != null) {
                var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
                var stream = Bass.BASS_StreamCreateFile(handle.AddrOfPinnedObject(), 0L, data.Length, BASSFlag.BASS_STREAM_DECODE);
                if (stream != 0) {
                    var length = Bass.BASS_ChannelGetLength(stream, BASSMode.BASS_POS_BYTE);
                    result = (int)Bass.BASS_ChannelBytes2Seconds(stream, length);
                    Bass.BASS_StreamFree(stream);
                }
                handle.Free();
            }
            return result;
        }

/// <summary>
/// Same result as the byte overload, read from a file. It returns -1 when the file cannot be
/// opened.
/// </summary>
public static int GetDuration(string path) {
            var stream = Bass.BASS_StreamCreateFile(path, 0L, 0L, BASSFlag.BASS_STREAM_DECODE);
            if (stream != 0) {
                var length = Bass.BASS_ChannelGetLength(stream, BASSMode.BASS_POS_BYTE);
                var result = (int)Bass.BASS_ChannelBytes2Seconds(stream, length);
                Bass.BASS_StreamFree(stream);
                return result;
            }
            return -1;
        }

        /// <summary>
        /// Unreadable files (-1) and files that throw are skipped. A zero-second file adds nothing.
        /// </summary>
        public static int GetTotalDuration(IEnumerable<string> paths) {
            int result = 0;
            foreach (var path in paths) {
                try {
                    int duration = GetDuration(path);
                    if (duration > 0) {
                        result += duration;
                    }
                } catch {
                    continue;
                }
            }
            return result;
        }
        /// <summary>
        /// Each readable track under LongTrackThreshold counts as shortTrackDuration, and longer
        /// ones count in full. For example, tracks of 200 s and 600 s with shortTrackDuration 30
        /// give 30 + 600 = 630.
        /// </summary>
        public static int GetTotalDuration(IEnumerable<string> paths, int shortTrackDuration) {
            int result = 0;
            foreach (var path in paths) {
                try {
                    int duration = GetDuration(path);
                    if (duration < 0) continue;
                    if (duration < LongTrackThreshold) {
                        result += shortTrackDuration;
                    } else {
                        result += duration;
                    }
                } catch {
                    continue;
                }
            }
            return result;
        }
        /// <summary>
        /// Decodes the whole buffer 2000 bytes at a time and counts reads whose low-word level is
        /// below 500. More than 200 such reads means silent, and data BASS cannot open also counts
        /// as silent.
        /// </summary>
        public static bool IsSilent(byte[] arr) {
            int tolerance = 500;
            byte[] buffer = new byte[2000];
            long timesSilence = 0;
            var handle = GCHandle.Alloc(arr, GCHandleType.Pinned);
            int stream = Bass.BASS_StreamCreateFile(handle.AddrOfPinnedObject(), 0L, arr.Length, BASSFlag.BASS_STREAM_DECODE);
            if (stream == 0) {
                handle.Free();
                return true;
            }
            // A decode channel reports PLAYING until its end is reached, so this loop walks the
            // whole buffer.
            while (Bass.BASS_ChannelIsActive(stream).Equals(BASSActive.BASS_ACTIVE_PLAYING)) {
                Bass.BASS_ChannelGetData(stream, buffer, 2000);
                if (Utils.LowWord32(Bass.BASS_ChannelGetLevel(stream)) < tolerance) timesSilence++;
            }
            Bass.BASS_StreamFree(stream);
            handle.Free();
            if (timesSilence > 200) return true;
            return false;
        }

        /// <summary>
        /// For 14 s up to 539 s it yields one list holding one track. At 540 s or more it yields
        /// one list per slice. Anything shorter, including a failed -1 duration, yields a single
        /// empty list.
        /// </summary>
        public async IAsyncEnumerable<List<AudioTrack>> GetSamplesAsync(string path, int duration) {
            if (duration is >= 14 and < LongTrackThreshold) {
                var samples = SampleTrack(path, duration, 14, 3);
                MergeFingerprints(samples);
                yield return samples;
                yield break;
            }
            if (duration >= LongTrackThreshold) {
                await foreach (var slice in SliceTrackAsync(path, 0L, 14)) {
                    yield return slice;
                }
                yield break;
            }
            yield return new List<AudioTrack>();
        }

        /// <summary>
        /// Splits each track's samples into audio samples and fingerprint samples that have a
        /// duration. It pairs the i-th of each into one combined sample inserted at index i,
        /// removing both originals. Unpaired samples, and those with neither audio nor fingerprint,
        /// stay as they are.
        /// </summary>
        private void MergeFingerprints(List<AudioTrack> tracks) {
            foreach (var item in tracks.ToList()) {
                var chromaSamples = new List<AudioSample>();
                var audioSamples = new List<AudioSample>();
                foreach (var sample in item.AudioSamples) {
                    if (sample.Audio != null) {
                        audioSamples.Add(sample);
                        continue;
                    }
                    if (!string.IsNullOrEmpty(sample.Chromaprint)) {
                        if (sample.Duration != null) chromaSamples.Add(sample);                    
                        continue;
                    }
                }
                for (int i = 0; i < chromaSamples.Count && i < audioSamples.Count; i++) {
                    var chromaSample = chromaSamples[i];
                    var audioSample = audioSamples[i];
                    var newSample = new AudioSample {
                        Audio = audioSample.Audio,
                        Chromaprint = chromaSample.Chromaprint,
                        Duration = chromaSample.Duration
                    };
                    item.AudioSamples.Remove(chromaSample);
                    item.AudioSamples.Remove(audioSample);
                    item.AudioSamples.Insert(i, newSample);
                }
            }
        }
        /// <summary>
        /// Wraps whatever fingerprints ComputeFingerprints yields into a single track that is not
        /// from a mix.
        /// </summary>
        private List<AudioTrack> CreateFingerprintTracks(string path, int duration) {
            var samples = new List<AudioSample>();
            foreach (var (chromaprint, length) in ComputeFingerprints(path, duration)) {
                var s = new AudioSample {
                    Duration = length,
                    Chromaprint = chromaprint,
                };
                samples.Add(s);
            }
            var audio = new AudioTrack {
                FilePath = path,
                Duration = duration,
                AudioSamples = samples,
                IsFromMix = false
            };
            return [audio];
        }
        /// <summary>
        /// Lazy iterator, so nothing opens until enumerated. The mixer resamples to 11025 Hz mono
        /// for Chromaprint.
        /// </summary>
        private IEnumerable<(string, int)> ComputeFingerprints(string path, int seconds) {
            var context = new ChromaContext();
            var fileStream = Bass.BASS_StreamCreateFile(path, 0L, 0L, BASSFlag.BASS_STREAM_DECODE);
            if (fileStream == 0) yield break;
            var mixerStream = BassMix.BASS_Mixer_StreamCreate(11025, 1, BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_MIXER_END);
            if (mixerStream != 0) {
                BassMix.BASS_Mixer_StreamAddChannel(mixerStream, fileStream, BASSFlag.BASS_DEFAULT);
            } else {
                Bass.BASS_StreamFree(fileStream);
                yield break;
            }
            // Mixer output is 16-bit, so a 200-second track gives 11025 × 2 × 200 = 4,410,000
            // bytes. The short buffer has that many elements, enough to hold it.
            var fingerprintLength = (int)Bass.BASS_ChannelSeconds2Bytes(mixerStream, seconds);
            var buffer = new short[fingerprintLength];
            long totalRead = 0;
            int read;

            // Only a read that fills fingerprintLength produces a fingerprint, and it moves
            // totalRead to the limit. So at most one fingerprint, covering `seconds`, comes out,
            // while a short read ends with none.
            while (Bass.BASS_ChannelIsActive(mixerStream).Equals(BASSActive.BASS_ACTIVE_PLAYING) && totalRead < fingerprintLength) {
                read = Bass.BASS_ChannelGetData(mixerStream, buffer, fingerprintLength);
                if (read < fingerprintLength) break;
                if (read <= 0) continue;
                
                context.Start(11025, 1);
                // read counts bytes. Halving it gives the number of 16-bit samples.
                context.Consume(buffer, read / 2);
                context.Finish();
                
                yield return (context.GetFingerprint(), seconds);
                totalRead += read;
            }
            
            Bass.BASS_ChannelStop(mixerStream);
            Bass.BASS_ChannelStop(fileStream);
            Bass.BASS_StreamFree(mixerStream);
            Bass.BASS_StreamFree(fileStream);
        }

        /// <summary>
        /// Start positions are random whole seconds, kept away from both ends by safeZone, and
        /// Random.Next excludes its upper bound. At 300 s, safeZone is 130, so Next(130, 156). At
        /// 150 s it is 40, so Next(40, 96). At 90 s it is 30, so Next(30, 46). At 60 s or less,
        /// Next(0, duration - 14).
        /// </summary>
        private List<AudioTrack> SampleTrack(string path, int duration, int sampleLength, int sampleCount) {
            var samples = new List<AudioSample>();
            if (duration is >= MinFingerprintLength and <= MaxFingerprintLength) {
                this.CreateFingerprintTracks(path, duration).ForEach(item => samples.AddRange(item.AudioSamples));
            }
            int stream = Bass.BASS_StreamCreateFile(path, 0L, 0L, BASSFlag.BASS_STREAM_DECODE);
            if (stream == 0) {
                return new List<AudioTrack>();
            }
            // Assigned before starting the encoder so the callback delegate is rooted for its
            // whole lifetime.
            encodeProc = this.OnEncoded;
            int encoder = BassEnc_Mp3.BASS_Encode_MP3_Start(stream, EncoderSettings.Preset.ToCommandLine(), BASSEncode.BASS_ENCODE_AUTOFREE, this.encodeProc, IntPtr.Zero);
            long sample = Bass.BASS_ChannelSeconds2Bytes(stream, sampleLength);
            // The rented array may be longer than requested. Each read still asks for exactly
            // `sample` bytes.
            byte[] bytes = ArrayPool<byte>.Shared.Rent((int)sample);
            try {
                for (int i = 0; i < sampleCount; i++) {
                    long startPos;
                    if (duration is >= 240) {
                        int safeZone = duration / 3 + 30; 
                        startPos = System.Random.Shared.Next(safeZone, duration - sampleLength - safeZone);
                    } else if (duration is >= 120) {
                        int safeZone = duration / 3 - 10; 
                        startPos = System.Random.Shared.Next(safeZone, duration - sampleLength - safeZone);
                    } else if (duration > 60) {
                        int safeZone = duration / 3;
                        startPos = System.Random.Shared.Next(safeZone, duration - sampleLength - safeZone);
                    } else {
                        startPos = System.Random.Shared.Next(0, duration - 14);
                    }
                    startPos = Bass.BASS_ChannelSeconds2Bytes(stream, startPos);
                    Bass.BASS_ChannelSetPosition(stream, startPos);
                    long bytesRead = 0;
                    // encodedBuffer is cleared, one decode call feeds the encoder, and the MP3
                    // bytes collected by OnEncoded are copied out. Usually one pass covers a whole
                    // sample, and each pass adds one sample.
                    while (bytesRead < sample) {
                        this.encodedBuffer.SetLength(0);
                        int decodedDataBytes = Bass.BASS_ChannelGetData(stream, bytes, (int)sample);
                        var sample2 = new AudioSample { Audio = this.encodedBuffer.ToArray(), Duration = sampleLength };
                        samples.Add(sample2);
                        bytesRead += decodedDataBytes;
                    }
                }
            } finally {
                ArrayPool<byte>.Shared.Return(bytes);
            }

            // Stops without waiting for queued data. The stream is freed only afterwards.
            BassEnc.BASS_Encode_StopEx(encoder, false);
            Bass.BASS_ChannelStop(stream);
            Bass.BASS_StreamFree(stream);
            var list = new List<AudioTrack>();
            var item2 = new AudioTrack {
                FilePath = path,
                Duration = duration,
                AudioSamples = samples,
                IsFromMix = false
            };
            list.Add(item2);
            return list;
        }

        /// <summary>
        /// Steps forward from startSeconds in sliceLength chunks while a whole slice still fits
        /// before the end, skipping the tail. A 600-second track with 14-second slices from 0 gives
        /// 42 slices starting at 0 through 574, and the last 12 seconds are dropped.
        /// </summary>
        private async IAsyncEnumerable<List<AudioTrack>> SliceTrackAsync(string path, long startSeconds, int sliceLength) {
            // A stream that fails to open yields one empty list instead of nothing.
            int stream = Bass.BASS_StreamCreateFile(path, 0L, 0L, BASSFlag.BASS_STREAM_DECODE);

            if (stream == 0) {
                yield return new List<AudioTrack>();
                yield break; 
            }

            long totalLength = Bass.BASS_ChannelGetLength(stream, BASSMode.BASS_POS_BYTE);
            long sliceBytes = Bass.BASS_ChannelSeconds2Bytes(stream, sliceLength);
            long position = Bass.BASS_ChannelSeconds2Bytes(stream, startSeconds);
            encodeProc = this.OnEncoded;
            int encoder = BassEnc_Mp3.BASS_Encode_MP3_Start(stream, EncoderSettings.Preset.ToCommandLine(), BASSEncode.BASS_ENCODE_AUTOFREE, this.encodeProc, IntPtr.Zero);

            var tracks = new List<AudioTrack>();
            byte[] buffer = ArrayPool<byte>.Shared.Rent((int)sliceBytes);
            try {
                while (position + sliceBytes < totalLength) {
                    Bass.BASS_ChannelSetPosition(stream, position);
                    long bytesRead = 0;
                    while (bytesRead < sliceBytes) {
                        encodedBuffer.SetLength(0);
                        int decodedDataBytes = Bass.BASS_ChannelGetData(stream, buffer, (int)sliceBytes);
                        var sample = new AudioSample {
                            Audio = encodedBuffer.ToArray(),
                            Duration = sliceLength
                        };
                        var track = new AudioTrack {
                            FilePath = path,
                            AudioSamples = [sample],
                            IsFromMix = true
                        };
                        tracks.Add(track);
                        bytesRead += decodedDataBytes;
                        // The same list instance is yielded and then cleared when the consumer
                        // asks for the next one. Consumers must copy it before moving on, and the
                        // 30 ms delay paces the output.
                        yield return tracks;
                        await Task.Delay(30);
                        tracks.Clear();
                    }
                    position += sliceBytes;
                }
            } finally {
                ArrayPool<byte>.Shared.Return(buffer);

                // Stopped without waiting for queued data, also when the consumer stops early. The
                // encoder frees itself with the channel because of BASS_ENCODE_AUTOFREE.
                BassEnc.BASS_Encode_StopEx(encoder, false);
                Bass.BASS_ChannelStop(stream);
                Bass.BASS_StreamFree(stream);
            }
        }

        /// <summary>
        /// Called by the encoder with each chunk of MP3 output. The sampling loops read
        /// encodedBuffer right after each decode call, so they rely on these bytes arriving during
        /// that call. Data passes through a pooled array into the shared stream.
        /// </summary>
        private void OnEncoded(int handle, int channel, IntPtr buffer, int length, long offset, IntPtr user) {
            if (encodedBuffer != null) {
                byte[] data = ArrayPool<byte>.Shared.Rent(length);
                try {
                    Marshal.Copy(buffer, data, 0, length);
                    encodedBuffer.Write(data, 0, length);
                } finally {
                    ArrayPool<byte>.Shared.Return(data);
                }
            }
        }
    }

    /// <summary>
    /// The encoder preset of the samples: LAME's stereo constant 128 kbit/s.
    /// </summary>
    public static class EncoderSettings {
        /// <summary>
        /// A mutable global: changing it affects every encoder started afterwards, on any instance.
        /// </summary>
        public static string Preset { get; set; } = AudioSampler.LameStereoCbr128;

        /// <summary>
        /// Returns the preset string unchanged, so the preset must already be a full LAME command
        /// line.
        /// </summary>
        public static string ToCommandLine(this string preset) => preset;
    }
}
