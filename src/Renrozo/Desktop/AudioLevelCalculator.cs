using System;

namespace Renrozo.Desktop
{
    public class AudioLevelCalculator
    {
        private static readonly int shortsize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(short));
        private static readonly int floatsize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(float));

        public static double GetFactorFromDecibel(double value, double fromfactor)
        {
            double minimumdBFS = 1;
            double minimumpeakPowerNew = 0.0001;

            double maximumdBFS = 1;
            double maximumpeakPowerNew = fromfactor;

            // Converts dB to a linear amplitude: 0 dB gives 1, -20 dB gives 0.1.
            double linearpowerpercent = Math.Pow(10, value / 20);

            double x = minimumdBFS - minimumpeakPowerNew;
            double y = maximumpeakPowerNew - maximumdBFS;

            // A linear map with 0.0001 giving 1 and 1 giving fromfactor; for example fromfactor 2
            // at 0 dB gives 2.
            return (linearpowerpercent - minimumpeakPowerNew) * y / x + maximumdBFS;
        }

        /// <summary>
        /// Konvertiert Byte-Array zu Float-Array (Int16-Audio-Datenpaare)
        /// </summary>
        /// <param name="bytes">Byte-Array</param>
        /// <returns>Float-Array (Audio-Peak-Daten)</returns>
        public static short[] BytesToShortArray(byte[] bytes)
        {
            // A trailing odd byte makes ToInt16 throw, because the loop runs while num is less
            // than the length.
            short[] data = new short[bytes.Length / shortsize];
            int index = 0, num = 0;
            while (num < bytes.Length)
            {
                short value = BitConverter.ToInt16(bytes, num);
                data[index++] = value;
                num += shortsize;
            }

            return data;
        }

        /// <summary>
        /// Konvertiert Byte-Array zu Float-Array (Audio-Peak-Datenpaare)
        /// </summary>
        /// <param name="bytes">Byte-Array</param>
        /// <returns>Float-Array (Audio-Peak-Daten)</returns>
        public static float[] BytesToFloatArray(byte[] bytes)
        {
            // A length that is not a multiple of 4 makes ToSingle throw.
            float[] data = new float[bytes.Length / floatsize];
            int index = 0, num = 0;
            while (num < bytes.Length)
            {
                float value = BitConverter.ToSingle(bytes, num);
                data[index++] = value;
                num += floatsize;
            }

            return data;
        }

        /// <summary>
        /// Berechnung des RMS- und Peak-dBFS-Wertes aus einem Byte-Array (PCM-Audio-Daten)
        /// </summary>
        /// <param name="bytes">Byte-Array</param>
        /// <returns>Aus diesen Daten berechnete RMS- und Peak-dBFS-Werte</returns>
        public static (double rmsdBFS, double peakdBFS) GetAudioLevels(byte[] bytes) => GetAudioLevels(BytesToShortArray(bytes));

        /// <summary>
        /// Berechnung des RMS- und Peak-dBFS-Wertes aus einem Byte-Array (Float32-Audio-Daten)
        /// </summary>
        /// <param name="bytes">Byte-Array</param>
        /// <returns>Aus diesen Daten berechnete RMS- und Peak-dBFS-Werte</returns>
        public static (double rmsdBFS, double peakdBFS) GetFloatAudioLevels(byte[] bytes) => GetAudioLevels(BytesToFloatArray(bytes));

        /// <summary>
        /// Berechnung des RMS- und Peak-dBFS-Wertes aus einem Float-Array (Audio-Peak-Daten)
        /// </summary>
        /// <param name="floatArray">Float-Array</param>
        /// <returns>Aus diesen Daten berechnete RMS- und Peak-dBFS-Werte</returns>
        public static (double rmsdBFS, double peakdBFS) GetAudioLevels(short[] floatArray)
        {
            /* RMS-Wert */
            double sumOfSquares = 0;
            double peakValue = 0;
            short maximumpossiblevalue = short.MaxValue;

            foreach (short currentValue in floatArray)
            {
                double floatValue = currentValue / (double)maximumpossiblevalue;
                sumOfSquares += floatValue * floatValue;

                // MinValue is clamped to MaxValue because Math.Abs would overflow on it.
                short absoluteValue = Math.Abs(currentValue == short.MinValue ? short.MaxValue : currentValue);
                if (absoluteValue > peakValue)
                {
                    peakValue = absoluteValue;
                }
            }

            // 10·log10 of the mean square equals the RMS in dBFS; an empty array or pure silence
            // gives NaN or -Infinity.
            double root = (10 * Math.Log10((sumOfSquares / floatArray.Length)));

            /* AudioChannelPeak-Wert */
            double channelPeakdBFS = (20 * Math.Log10(peakValue / maximumpossiblevalue));

            return (root, channelPeakdBFS);
        }

        /// <summary>
        /// Berechnung des RMS- und Peak-dBFS-Wertes aus einem Float-Array (Audio-Peak-Daten) (Float32-Audio-Daten)
        /// </summary>
        /// <param name="floatArray">Float-Array</param>
        /// <returns>Aus diesen Daten berechnete RMS- und Peak-dBFS-Werte</returns>
        public static (double rmsdBFS, double peakdBFS) GetAudioLevels(float[] floatArray)
        {
            /* RMS-Wert */
            float sumOfSquares = 0;
            float peakValue = 0;

            foreach (float currentValue in floatArray)
            {
                // NaN samples are left out of the sum but still counted in the length.
                if (!float.IsNaN(currentValue))
                {
                    sumOfSquares += currentValue * currentValue;

                    float absoluteValue = Math.Abs(currentValue);
                    if (absoluteValue > peakValue)
                    {
                        peakValue = absoluteValue;
                    }
                }
            }

            double rms = sumOfSquares;
            double meanRMS = rms / floatArray.Length;
            double rootMeanSquare = Math.Sqrt(meanRMS);
            // 20·log10 of the root equals the RMS in dBFS, as the short samples' 10·log10 of the
            // mean square; for an RMS of 0.1 it gives -20.
            double rootResult = (20 * Math.Log10(rootMeanSquare));

            /* AudioChannelPeak-Wert */
            double channelPeakdBFS = 20 * Math.Log10(peakValue);

            return (rootResult, channelPeakdBFS);
        }
    }
}
