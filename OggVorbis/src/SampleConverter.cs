/*
 * Converts between raw audio bytes and float samples in one fixed encoding, chosen once from an
 * NAudio WaveFormat when the object is built. GetSamples decodes bytes into floats of roughly -1
 * to 1, and ConvertSamples encodes floats back into bytes, clamping values outside that range.
 * SamplesCount and BytesCount translate sizes between the two sides. All counts are single sample
 * values; channels are never looked at, so interleaved frames pass through as a flat sequence.
 */
using NAudio.Wave;
using System;

namespace OggVorbis
{
    public unsafe class SampleConverter
    {
        #region Fields

        /// <summary>
        /// Internal encoding tag picked by DetectCoding; every conversion method switches on it.
        /// </summary>
        private enum WaveCoding
        {
            Pcm8 = 0,
            Pcm16 = 1,
            Pcm24 = 2, // Custom NAudio.Wave
            Pcm32 = 3, // Custom NAudio.Wave
            Float32 = 4,
        }

        /// <summary>
        /// Half of the unsigned 8-bit range, so v * 127.5 + 127.5 maps -1 to 0 and +1 to 255.
        /// </summary>
        private const float Amp8 = 127.5f;

        /// <summary>
        /// Largest positive value of a signed 16-, 24- and 32-bit sample, used as the scale when
        /// encoding floats.
        /// </summary>
        private const int Amp16 = 0x00007fff;
        private const int Amp24 = 0x007fffff;
        private const int Amp32 = 0x7fffffff;

        private readonly WaveFormat _waveFormat;
        private readonly WaveCoding _coding;

        #endregion Fields

        #region Constructors

        public SampleConverter(WaveFormat waveFormat)
        {
            _waveFormat = waveFormat;
            _coding = DetectCoding(waveFormat);
        }

        /// <summary>
        /// Maps encoding and bit depth to a coding; any other combination throws, so a converter
        /// never exists with an unsupported coding.
        /// </summary>
        private static WaveCoding DetectCoding(WaveFormat format)
        {
            if (format.Encoding == WaveFormatEncoding.Pcm)
            {
                if (format.BitsPerSample == 8)
                    return WaveCoding.Pcm8;
                if (format.BitsPerSample == 16)
                    return WaveCoding.Pcm16;
                if (format.BitsPerSample == 24)
                    return WaveCoding.Pcm24;
                if (format.BitsPerSample == 32)
                    return WaveCoding.Pcm32;
            }
            else if (format.Encoding == WaveFormatEncoding.Extensible)
            {
                // For Extensible formats 32 bits is read as float, not as integer PCM.
                if (format.BitsPerSample == 8)
                    return WaveCoding.Pcm8;
                else if (format.BitsPerSample == 16)
                    return WaveCoding.Pcm16;
                else if (format.BitsPerSample == 24)
                    return WaveCoding.Pcm24;
                else if (format.BitsPerSample == 32)
                    return WaveCoding.Float32;
            }
            else if (format.Encoding == WaveFormatEncoding.IeeeFloat)
            {
                if (format.BitsPerSample == 32)
                    return WaveCoding.Float32;
            }
            throw new InvalidOperationException(string.Format(
                "Only 8, 16, 24 or 32 bit PCM or Extensible and 32 bit IEEE float audio data supported, not {0}, {1} bps ", format.Encoding, format.SampleRate));
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Decodes bytesCount bytes from buffer at offset into samples starting at sampleOffset and
        /// returns the number of samples written. The byte range is checked up front; samples is
        /// not, so it must hold sampleOffset plus SamplesCount(bytesCount) entries. For 16, 24 and
        /// 32 bits, bytesCount must be a whole number of samples, or an ArgumentException is
        /// thrown.
        /// </summary>
        public int GetSamples(byte[] buffer, float[] samples, int offset, int sampleOffset, int bytesCount)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer));
            }

            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(offset), "offset must be or greater than zero");
            }

            if (bytesCount < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(bytesCount), "bytes count must be greater than zero");
            }

            if (offset + bytesCount > buffer.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(bytesCount), "buffer too small, or offset + bytesCount too large");
            }

            // Integer division drops any trailing partial sample for codings that are not checked
            // below.
            var sampleCount = SamplesCount(bytesCount);

            switch (_coding)
            {
                case WaveCoding.Pcm8:
                    fixed (byte* sourcePtr = buffer)
                    {
                        for (var i = 0; i < sampleCount; i++)
                        {
                            // Unsigned bytes are centred on 127.5: 0 gives -1, 255 gives +1 and
                            // 128 gives about 0.0039.
                            samples[sampleOffset++] = (float)(sourcePtr[offset + i] / 127.5 - 1d);
                        }
                    }
                    return bytesCount;

                case WaveCoding.Pcm16:
                    if ((bytesCount & 1) != 0)
                    {
                        throw new ArgumentException("Invalid bytes count");
                    }

                    fixed (byte* sourcePtr = buffer)
                    {
                        // The bytes are reinterpreted as shorts in the machine's byte order.
                        // Dividing by 32767 maps 32767 to exactly 1, so -32768 comes out slightly
                        // below -1.
                        short* pointer = (short*)(sourcePtr + offset);
                        for (var i = 0; i < sampleCount; i++)
                        {
                            samples[sampleOffset++] = (pointer[i] / 32767f);
                        }
                    }
                    return bytesCount / 2;

                case WaveCoding.Pcm24:
                    if (bytesCount % 3 != 0)
                    {
                        throw new ArgumentException("Invalid bytes count");
                    }

                    for (var i = 0; i < sampleCount; i++)
                    {
                        // Little-endian three-byte value; casting the top byte to sbyte extends
                        // the sign. E.g. FF FF 7F gives 8388607, which is 1.0, and 00 00 80 gives
                        // -8388608, which is slightly below -1.
                        samples[sampleOffset++] = (buffer[offset + 0] | (buffer[offset + 1] << 8) | ((sbyte)buffer[offset + 2] << 16)) / 8388607f;
                        offset += 3;
                    }

                    return bytesCount / 3;

                case WaveCoding.Pcm32:
                    if (bytesCount % 4 != 0)
                    {
                        throw new ArgumentException("Invalid bytes count");
                    }

                    fixed (byte* sourcePtr = buffer)
                    {
                        int* pointer = (int*)(sourcePtr + offset);
                        for (var i = 0; i < sampleCount; i++)
                        {
                            // Dividing by 2^31 keeps results in [-1, 1): int.MinValue gives
                            // exactly -1 and int.MaxValue just under 1.
                            samples[sampleOffset++] = (pointer[i] / 2147483648f);
                        }
                    }
                    return bytesCount / 4;
                case WaveCoding.Float32:
                    if ((bytesCount & 3) != 0)
                    {
                        throw new ArgumentException("Invalid bytes count");
                    }

                    fixed (byte* sourcePtr = buffer)
                    {
                        // Float data is copied unchanged, reinterpreted in the machine's byte
                        // order.
                        float* pointer = (float*)(sourcePtr + offset);
                        for (var i = 0; i < sampleCount; i++)
                        {
                            samples[sampleOffset++] = pointer[i];
                        }
                    }
                    return bytesCount / 4;

                default:
                    throw new Exception("Unsupported coding");
            }
        }

        /// <summary>
        /// Encodes the first samplesCount values of samples into buffer at offset and returns the
        /// number of bytes written, not samples. Values above +1 or below -1 are clamped to the
        /// extremes of the format. The output size is checked against buffer with BytesCount before
        /// anything is written.
        /// </summary>
        public int ConvertSamples(float[] samples, byte[] buffer, int offset, int samplesCount)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(samples));
            }

            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(offset), "offset must be or greater than zero");
            }

            if (samplesCount < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(samplesCount), "samplesCount must be or greater than zero");
            }

            if (samplesCount > samples.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(samplesCount), "samplesCount must be less or equal than samples count");
            }

            // The check needs BytesCount, so it relies on the coding chosen at construction.
            if (offset + BytesCount(samplesCount) > buffer.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(offset), "buffer too small to contains samplesCount samples");
            }

            switch (_coding)
            {
                case WaveCoding.Pcm8:
                    for (var i = 0; i < samplesCount; i++)
                    {
                        // Math.Round rounds halves to even, so 0.0 gives 127.5 and then 128, -1
                        // gives 0 and +1 gives 255. The cast result is replaced by the clamp below
                        // for values out of range.
                        byte sample = (byte)Math.Round(samples[i] * (double)Amp8 + Amp8);
                        if (samples[i] > +1) sample = 255;
                        if (samples[i] < -1) sample = 0;
                        buffer[offset++] = sample;
                    }
                    return samplesCount;

                case WaveCoding.Pcm16:
                    for (var i = 0; i < samplesCount; i++)
                    {
                        // -1 encodes to -32767; only values below -1 reach -32768 through the
                        // clamp.
                        short sample = (short)Math.Round(samples[i] * (double)Amp16);
                        if (samples[i] > +1) sample = Amp16;
                        if (samples[i] < -1) sample = unchecked((short)0x8000);
                        buffer[offset++] = (byte)((sample >> 0) & 0xFF);
                        // The uint cast sign-extends a negative short, and the byte cast keeps
                        // bits 8 to 15; e.g. -2 (0xFFFE) is written as FE then FF, little-endian.
                        buffer[offset++] = (byte)((uint)sample >> 8);
                    }
                    return samplesCount * 2;

                case WaveCoding.Pcm24:
                    for (var i = 0; i < samplesCount; i++)
                    {
                        // Only the low three bytes of the two's-complement int are written,
                        // little-endian; e.g. -1.0 gives -8388607, written as 01 00 80.
                        int sample = (int)Math.Round(samples[i] * (double)Amp24);
                        if (samples[i] > +1) sample = Amp24;
                        if (samples[i] < -1) sample = -Amp24 - 1;
                        buffer[offset++] = (byte)((sample >> 0) & 0xFF);
                        buffer[offset++] = (byte)((sample >> 8) & 0xFF);
                        buffer[offset++] = (byte)((sample >> 16) & 0xFF);
                    }
                    return samplesCount * 3;

                case WaveCoding.Pcm32:
                    for (var i = 0; i < samplesCount; i++)
                    {
                        // Scaling is done in double, so +1 gives exactly int.MaxValue before the
                        // clamp.
                        int sample = (int)Math.Round(samples[i] * (double)Amp32);
                        if (samples[i] > +1) sample = Amp32;
                        if (samples[i] < -1) sample = unchecked((int)0x80000000);
                        buffer[offset++] = (byte)((sample >> 0) & 0xFF);
                        buffer[offset++] = (byte)((sample >> 8) & 0xFF);
                        buffer[offset++] = (byte)((sample >> 16) & 0xFF);
                        buffer[offset++] = (byte)((sample >> 24) & 0xFF);
                    }
                    return samplesCount * 4;

                case WaveCoding.Float32:
                    fixed (byte* destinationPtr = buffer)
                    {
                        // Float output is written in the machine's byte order through a pointer.
                        float* pointer = (float*)(destinationPtr + offset);
                        for (var i = 0; i < samplesCount; i++)
                        {
                            pointer[i] = samples[i];
                        }
                    }
                    return samplesCount * 4;

                default:
                    throw new Exception("Unsupported coding");
            }
        }

        /// <summary>
        /// Bytes to whole samples for the current coding, dropping remainders; e.g. 7 bytes at 16
        /// bits gives 3 and 10 bytes at 24 bits gives 3.
        /// </summary>
        public int SamplesCount(int bytesCount)
        {
            switch (_coding)
            {
                case WaveCoding.Pcm8:
                    return bytesCount;

                case WaveCoding.Pcm16:
                    return bytesCount / 2;

                case WaveCoding.Pcm24:
                    return bytesCount / 3;

                case WaveCoding.Float32:
                case WaveCoding.Pcm32:
                    return bytesCount / 4;

                default:
                    throw new Exception("Unsupported coding");
            }
        }

        /// <summary>
        /// Inverse of SamplesCount: the byte size of samplesCount samples, e.g. 5 samples at 24
        /// bits gives 15 bytes.
        /// </summary>
        public int BytesCount(int samplesCount)
        {
            switch (_coding)
            {
                case WaveCoding.Pcm8:
                    return samplesCount;

                case WaveCoding.Pcm16:
                    return samplesCount * 2;

                case WaveCoding.Pcm24:
                    return samplesCount * 3;

                case WaveCoding.Float32:
                case WaveCoding.Pcm32:
                    return samplesCount * 4;

                default:
                    throw new Exception("Unsupported coding");
            }
        }

        #endregion Methods
    }
}
