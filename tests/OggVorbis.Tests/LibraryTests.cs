/*
 * Exercises the Ogg Vorbis library with xUnit tests that build sine tones in the test itself. Most
 * tests encode them through VorbisFileWriter into a MemoryStream or temporary file, then decode
 * them with VorbisFileReader and check the format, tags, length, amplitude, page order and
 * seeking. Tone and Encode are the shared helpers: Tone makes interleaved floats, and Encode runs
 * a writer over them with an optional hook for edits before the first sample. The sample
 * converter, bitrate mapping, format serialization and the three FIFOs are tested apart from the
 * codec, and temporary files are deleted in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using NAudio.Wave;
using OggVorbis;
using OggVorbis.Interop;
using Xunit;

namespace OggVorbis.Tests
{
    public class LibraryTests
    {
        /// <summary>A sine tone, interleaved over the channels, made in the test.</summary>
        static float[] Tone(int rate, int channels, int frames, double hz = 440)
        {
            // Every channel of a frame gets the same value at amplitude 0.5, so decoded peaks near
            // 0.5 are what later tests check for; for example, 2 channels and 44100 frames give
            // 88200 floats.
            var samples = new float[frames * channels];
            for (var i = 0; i < frames; i++)
                for (var c = 0; c < channels; c++)
                    samples[i * channels + c] = (float)(0.5 * Math.Sin(2 * Math.PI * hz * i / rate));
            return samples;
        }

        /// <summary>
        /// The hook runs after the writer is built but before any sample is written, which is the
        /// window in which tags can still change; disposing the writer ends the stream, and the
        /// MemoryStream must still be open afterwards because its position is reset.
        /// </summary>
        static MemoryStream Encode(WaveFormat format, float[] samples, Action<VorbisFileWriter> before = null)
        {
            var output = new MemoryStream();
            using (var writer = new VorbisFileWriter(output, format, false))
            {
                before?.Invoke(writer);
                writer.WriteSamples(samples, 0, samples.Length);
            }
            output.Position = 0;
            return output;
        }

        [Fact]
        public void WriterEncodesFileAndStreamInVbrAndAbr()
        {
            var file = Path.GetTempFileName();
            try
            {
                using (var writer = new VorbisFileWriter(file, new WaveFormat(44100, 16, 2)))
                {
                    // 44100 stereo 16-bit frames take 44100 × 2 × 2 bytes; ConvertSamples fills
                    // them from 88200 floats.
                    var pcm = new byte[44100 * 4];
                    new SampleConverter(writer.WaveFormat).ConvertSamples(Tone(44100, 2, 44100), pcm, 0, 88200);
                    // 43 whole 1024-frame blocks, a flush that leaves nothing in the FIFO, then the rest.
                    writer.Write(pcm, 0, 43 * 1024 * 4);
                    writer.Flush();
                    // 43 × 1024 × 4 is 176128 bytes, so the rest is 176400 − 176128 = 272 bytes,
                    // or 68 frames.
                    writer.Write(pcm, 43 * 1024 * 4, pcm.Length - 43 * 1024 * 4);
                    writer.FinalizeRecord();
                    // Once FinalizeRecord has run, further writes are refused with
                    // InvalidOperationException.
                    Assert.Throws<InvalidOperationException>(() => writer.WriteSamples(new float[2], 0, 2));
                }
                using (var reader = new VorbisFileReader(file))
                {
                    // SampleCount counts frames, not interleaved samples: 44100 for one second of
                    // stereo.
                    Assert.Equal(44100, reader.SampleCount);
                    Assert.Equal(2, reader.WaveFormat.Channels);
                }

                // The asserts show the argument order: 64000 comes back as MaxBitrate and 48000 as
                // NominalBitrate.
                using (var abr = Encode(new VorbisWaveFormat(22050, 1, 64000, 48000, 32000), Tone(22050, 1, 22050)))
                using (var reader = new VorbisFileReader(abr))
                {
                    Assert.Equal(22050, reader.WaveFormat.SampleRate);
                    Assert.Equal(48000, ((VorbisWaveFormat)reader.WaveFormat).NominalBitrate);
                    Assert.Equal(64000, ((VorbisWaveFormat)reader.WaveFormat).MaxBitrate);
                }

                // continueFromEnd writes a second stream after the first, which stays as it was.
                var first = File.ReadAllBytes(file);
                using (var writer = new VorbisFileWriter(file, new WaveFormat(8000, 16, 1), continueFromEnd: true))
                    writer.WriteSamples(Tone(8000, 1, 800), 0, 800);
                var chained = File.ReadAllBytes(file);
                // The bytes of the first stream must be the unchanged prefix of the file, and
                // "OggS", the Ogg page capture pattern, must start right after them.
                Assert.Equal(first, chained.Take(first.Length));
                Assert.Equal("OggS", Encoding.ASCII.GetString(chained, first.Length, 4));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void CreateVorbisFileEncodesAProvider()
        {
            var file = Path.GetTempFileName();
            try
            {
                // A 24-bit mono WAV: a frame is 3 bytes, which 4096 does not divide.
                var wav = new MemoryStream();
                using (var wavWriter = new WaveFileWriter(wav, new WaveFormat(8000, 24, 1)))
                    wavWriter.WriteSamples(Tone(8000, 1, 8000), 0, 8000);
                // The WAV bytes are copied into a new stream because ToArray still works on a
                // MemoryStream after the WaveFileWriter has closed it.
                using (var wavReader = new WaveFileReader(new MemoryStream(wav.ToArray())))
                    VorbisFileWriter.CreateVorbisFile(file, wavReader);
                // 8000 frames at 8000 Hz come back as exactly one second.
                using (var reader = new VorbisFileReader(file))
                    Assert.Equal(TimeSpan.FromSeconds(1), reader.TotalTime);
                // 24-bit stereo from a raw stream whose last frame is cut short, so a read ends inside a frame.
                VorbisFileWriter.CreateVorbisFile(file, new RawSourceWaveStream(new MemoryStream(new byte[8000 * 6 + 4]), new WaveFormat(8000, 24, 2)));
                // The input held 8000 whole 6-byte frames plus 4 stray bytes; a count of 8000
                // shows the partial frame adds no sample.
                using (var reader = new VorbisFileReader(file))
                    Assert.Equal(8000, reader.SampleCount);
                // The target path runs through an existing file as if it were a folder, and the
                // provider is null; the call must fail with ArgumentException.
                Assert.Throws<ArgumentException>(() => VorbisFileWriter.CreateVorbisFile(Path.Combine(file, "no", "x.ogg"), null));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void TagsAreEditableUntilTheStreamStarts()
        {
            using (var ogg = Encode(new WaveFormat(8000, 16, 1), Tone(8000, 1, 800), writer =>
            {
                // A writer starts with an Encoder tag before anything is added.
                Assert.Equal("TORLATIX", writer.GetHeader("Encoder"));
                // A Cyrillic value checks that non-ASCII text survives the round trip.
                writer.AddHeader("TITLE", "Ответ");
                writer.AddHeader("ARTIST", "x");
                Assert.Throws<ArgumentException>(() => writer.AddHeader("TITLE", "again"));
                writer.RemoveHeader("ARTIST");
                // Removing a key that is absent does not throw, while adding a duplicate key or an
                // empty key does.
                writer.RemoveHeader("MISSING");
                Assert.Throws<ArgumentNullException>(() => writer.AddHeader("", "v"));
                writer.WriteHeader();
                // After WriteHeader, every tag edit throws InvalidOperationException.
                Assert.Throws<InvalidOperationException>(() => writer.AddHeader("LATE", "v"));
                Assert.Throws<InvalidOperationException>(() => writer.RemoveHeader("TITLE"));
                Assert.Throws<InvalidOperationException>(() => writer.ClearHeaders());
            }))
            using (var reader = new VorbisFileReader(ogg))
            {
                // The tags are sorted before the comparison, so their order in Headers does not
                // matter.
                Assert.Equal(new[] { "Encoder=TORLATIX", "TITLE=Ответ" },
                    reader.Headers.Select(h => h.Key + "=" + h.Value).OrderBy(h => h).ToArray());
            }

            // ClearHeaders also drops the default Encoder tag, so no tags come back at all.
            using (var ogg = Encode(new WaveFormat(8000, 16, 1), Tone(8000, 1, 800), writer => writer.ClearHeaders()))
            using (var reader = new VorbisFileReader(ogg))
                Assert.Empty(reader.Headers);
        }

        [Fact]
        public void ReaderDecodesFormatTagsLengthAndSamples()
        {
            var tone = Tone(44100, 2, 44100);
            using (var ogg = Encode(new VorbisWaveFormat(44100, 2, .4f), tone))
            using (var reader = new VorbisFileReader(ogg))
            {
                Assert.Equal(44100, reader.WaveFormat.SampleRate);
                Assert.Equal(2, reader.WaveFormat.Channels);
                // The nominal bitrate that ogginfo prints for quality .4 at 44.1 kHz stereo.
                Assert.Equal(128000, ((VorbisWaveFormat)reader.WaveFormat).NominalBitrate);
                Assert.Equal("TORLATIX", reader.Headers["Encoder"]);
                Assert.Equal(44100, reader.SampleCount);
                Assert.Equal(TimeSpan.FromSeconds(1), reader.TotalTime);

                // The buffer holds 1001 floats but only 1000 come back: reads stop at whole stereo
                // frames, so 1001 rounds down to 500 frames.
                var decoded = new float[1001];
                Assert.Equal(1000, reader.Read(decoded, 0, decoded.Length));
                // The first 200 samples are skipped, and the peak of the rest must be near the 0.5
                // amplitude of the tone.
                Assert.InRange(decoded.Skip(200).Take(800).Max(), 0.4f, 0.6f);
                var bytes = new byte[4000];
                // The byte read of 4000 counts as 1000 samples in the total below, which means 4
                // bytes per sample: 88200 − 1000 − 1000 samples remain.
                Assert.Equal(4000, reader.Read(bytes, 0, bytes.Length));
                var rest = 0;
                int read;
                while ((read = reader.Read(decoded, 0, 1000)) > 0) rest += read;
                Assert.Equal(88200 - 1000 - 1000, rest);

                // The pages are numbered from 0 in the order they were written.
                var pages = ogg.ToArray();
                using (var sync = new OggSync(VorbisInterop.DefaultOgg))
                using (var page = new OggPage(VorbisInterop.DefaultOgg))
                {
                    // The whole encoded stream is fed to a raw Ogg sync so its pages can be taken
                    // out one at a time.
                    sync.Write(pages, pages.Length);
                    var numbers = new List<int>();
                    while (sync.PageOut(page, 0)) numbers.Add(page.PageNo);
                    // The page numbers must run 0, 1, 2 and so on with no gap.
                    Assert.Equal(Enumerable.Range(0, numbers.Count), numbers);
                }
            }

            // Input that cannot seek, as from a network, is decoded as it comes.
            var packed = new MemoryStream();
            // The stream is compressed into packed, which is left open, and then read through a
            // decompressing DeflateStream, which cannot seek.
            using (var ogg = Encode(new WaveFormat(8000, 16, 1), Tone(8000, 1, 8000)))
            using (var deflate = new DeflateStream(packed, CompressionMode.Compress, true))
                ogg.CopyTo(deflate);
            packed.Position = 0;
            using (var reader = new VorbisFileReader(new DeflateStream(packed, CompressionMode.Decompress)))
            {
                Assert.Equal(8000, reader.WaveFormat.SampleRate);
                // Asking for 9000 samples returns the whole 8000-sample tone.
                Assert.Equal(8000, reader.Read(new float[9000], 0, 9000));
            }
        }

        [Fact]
        public void ReaderRefusesInputThatIsNotOgg()
        {
            var notOgg = new MemoryStream(Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray());
            // A ramp of bytes 0 to 255, repeated, is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => new VorbisFileReader(notOgg));
        }

        [Fact]
        public void SeekSampleMovesTheDecodingPosition()
        {
            var rate = 44100;
            // A soft tone for the first half, a loud one for the second, over many pages.
            var samples = Tone(rate, 1, rate * 3).Select(x => x / 5).Concat(Tone(rate, 1, rate * 3)).ToArray();
            using (var ogg = Encode(new WaveFormat(rate, 16, 1), samples))
            using (var reader = new VorbisFileReader(ogg))
            {
                // Decoding resumes at the start of the page that holds the sample asked for.
                var reached = reader.SeekSample(rate * 4);
                // The position reached can be earlier than the sample asked for, but not before
                // the first second.
                Assert.InRange(reached, rate, rate * 4);
                // CurrentTime is the position reached divided by the rate; for example, 176400 at
                // 44100 Hz gives 4 s.
                Assert.Equal(TimeSpan.FromTicks(reached * 10000000L / rate), reader.CurrentTime);
                var buffer = new float[4000];
                reader.Read(buffer, 0, buffer.Length);
                // The expected peak depends on which half the position reached lies in: about 0.1
                // before the switch at rate × 3 (with an 8000-sample margin), otherwise about 0.5.
                Assert.InRange(buffer.Max(), reached < rate * 3 - 8000 ? 0.05f : 0.4f, reached < rate * 3 - 8000 ? 0.15f : 0.6f);

                // Setting CurrentTime to zero seeks back, so the next read is in the soft half.
                reader.CurrentTime = TimeSpan.Zero;
                Assert.Equal(TimeSpan.Zero, reader.CurrentTime);
                reader.Read(buffer, 0, buffer.Length);
                Assert.InRange(buffer.Max(), 0.05f, 0.15f);
            }
        }

        [Fact]
        public void SampleConverterConvertsEveryWidthBothWays()
        {
            // The values include both ends of the range; the 0.01 tolerance covers 8-bit
            // quantization, whose step is 1/128 ≈ 0.0078.
            var floats = new[] { -1f, -0.5f, 0f, 0.25f, 1f };
            foreach (var format in new[] { new WaveFormat(8000, 8, 1), new WaveFormat(8000, 16, 1), new WaveFormat(8000, 24, 1), new WaveFormat(8000, 32, 1), WaveFormat.CreateIeeeFloatWaveFormat(8000, 1) })
            {
                var converter = new SampleConverter(format);
                var bytes = new byte[converter.BytesCount(floats.Length)];
                // ConvertSamples returns the number of bytes written, which must equal BytesCount
                // for the same number of samples.
                Assert.Equal(bytes.Length, converter.ConvertSamples(floats, bytes, 0, floats.Length));
                var back = new float[floats.Length];
                converter.GetSamples(bytes, back, 0, 0, bytes.Length);
                for (var i = 0; i < floats.Length; i++)
                    Assert.InRange(back[i], floats[i] - 0.01f, floats[i] + 0.01f);
            }
        }

        [Fact]
        public void SampleConverterClampsAndChecksItsArguments()
        {
            var pcm16 = new SampleConverter(new WaveFormat(8000, 16, 1));
            var bytes = new byte[4];
            pcm16.ConvertSamples(new[] { 2f, -2f }, bytes, 0, 2);
            // 2 and −2 clamp to 32767 and −32768, which are stored little-endian as FF 7F and 00
            // 80.
            Assert.Equal(new byte[] { 0xFF, 0x7F, 0x00, 0x80 }, bytes);
            var pcm8 = new byte[2];
            new SampleConverter(new WaveFormat(8000, 8, 1)).ConvertSamples(new[] { 3f, -3f }, pcm8, 0, 2);
            // 8-bit PCM is unsigned, so values clamp to 255 and 0.
            Assert.Equal(new byte[] { 255, 0 }, pcm8);

            // 3 bytes are not a whole number of 16-bit samples, just as 4 bytes are not of 24-bit
            // ones.
            Assert.Throws<ArgumentException>(() => pcm16.GetSamples(new byte[3], new float[2], 0, 0, 3));
            Assert.Throws<ArgumentException>(() => new SampleConverter(new WaveFormat(8000, 24, 1)).GetSamples(new byte[4], new float[2], 0, 0, 4));
            Assert.Throws<ArgumentOutOfRangeException>(() => pcm16.GetSamples(new byte[4], new float[2], 2, 0, 4));
            // 4 floats need 8 bytes at 16 bits but only 4 are given; the next line asks for 2
            // floats from an array of 1.
            Assert.Throws<ArgumentOutOfRangeException>(() => pcm16.ConvertSamples(new float[4], new byte[4], 0, 4));
            Assert.Throws<ArgumentOutOfRangeException>(() => pcm16.ConvertSamples(new float[1], new byte[4], 0, 2));
            // A-law is not a supported encoding, so the constructor throws
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => new SampleConverter(WaveFormat.CreateALawFormat(8000, 1)));
        }

        [Fact]
        public void RateMappingInterpolatesBitratesAndRefusesOutOfRange()
        {
            // Between .4 (64000 x 2) and .5 (80000 x 2); the fraction is truncated.
            Assert.InRange(VorbisRateMapping.Bitrate(44100, 2, .45f), 143900, 144000);
            // Quality −.2 is still accepted and gives the minimum bitrate, while −.3 is out of
            // range.
            Assert.Equal(VorbisRateMapping.MinimumBitrate(44100, 2), VorbisRateMapping.Bitrate(44100, 2, -.2f));
            Assert.Equal(32000, VorbisRateMapping.MinimumBitrate(44100, 2));
            Assert.Equal(168000, VorbisRateMapping.MinimumBitrate(48000, 6));
            Assert.Equal(0, VorbisRateMapping.MaximumBitrate(96000, 2));
            Assert.Equal(new[] { 8000, 11025, 16000, 22050, 32000, 44100, 48000, 96000 }, VorbisRateMapping.StandardSampleRates());
            // The standard bitrates depend on the channel count, so stereo and mono give different
            // lists at 8000 Hz.
            Assert.Equal(new[] { 10000, 12000, 18000, 64000 }, VorbisRateMapping.StandardBitrates(8000, 2));
            Assert.Equal(new[] { 8000, 10000, 14000, 42000 }, VorbisRateMapping.StandardBitrates(8000, 1));
            // A rate below 8000, the lowest standard rate, is refused, as are 200000 Hz, zero
            // channels and a quality above 1.
            Assert.Throws<ArgumentOutOfRangeException>(() => VorbisRateMapping.Bitrate(7999, 1, .5f));
            Assert.Throws<ArgumentOutOfRangeException>(() => VorbisRateMapping.MinimumBitrate(200000, 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => VorbisRateMapping.Bitrate(44100, 0, .5f));
            Assert.Throws<ArgumentOutOfRangeException>(() => VorbisRateMapping.Bitrate(44100, 1, 1.1f));
            Assert.Throws<ArgumentOutOfRangeException>(() => VorbisRateMapping.Bitrate(44100, 1, -.3f));
        }

        [Fact]
        public void VorbisWaveFormatSerializesAndReadsBack()
        {
            // One format is quality-based, and the other sets max, nominal and min bitrates.
            foreach (var format in new[] { new VorbisWaveFormat(32000, 2, .3f), new VorbisWaveFormat(44100, 1, 96000, 64000, 32000) })
            {
                var stream = new MemoryStream();
                format.Serialize(new BinaryWriter(stream));
                stream.Position = 0;
                var back = new VorbisWaveFormat(new BinaryReader(stream));
                // Reading back consumes exactly the bytes that Serialize wrote.
                Assert.Equal(stream.Length, stream.Position);
                Assert.Equal(format.SampleRate, back.SampleRate);
                Assert.Equal(format.Channels, back.Channels);
                // Whatever the format, it reads back with IeeeFloat encoding.
                Assert.Equal(WaveFormatEncoding.IeeeFloat, back.Encoding);
                Assert.Equal(format.Vbr, back.Vbr);
                Assert.Equal(format.VbrQuality, back.VbrQuality);
                Assert.Equal(format.MaxBitrate, back.MaxBitrate);
                Assert.Equal(format.NominalBitrate, back.NominalBitrate);
                Assert.Equal(format.MinBitrate, back.MinBitrate);
            }
        }

        [Fact]
        public void FifosKeepOrderAcrossWrapAndGrowth()
        {
            var bytes = new ByteFifo();
            var output = new byte[10];
            // An empty FIFO reads 0 bytes rather than blocking.
            Assert.Equal(0, bytes.Read(output, 0, 10));
            bytes.Write(new byte[] { 1, 2, 3, 4, 5, 6 }, 0, 6);
            Assert.Equal(4, bytes.Read(output, 0, 4));
            // After 4 of 6 bytes are read, 5 and 6 remain; then 9 to 13 are added from offset 2,
            // giving 7 bytes.
            bytes.Write(new byte[] { 7, 8, 9, 10, 11, 12, 13 }, 2, 5);
            Assert.Equal(7, bytes.Available);
            Assert.Equal(7, bytes.Read(output, 0, 10));
            // The leftover bytes come out before the new ones.
            Assert.Equal(new byte[] { 5, 6, 9, 10, 11, 12, 13 }, output.Take(7));

            var floats = new Fifo();
            var big = Enumerable.Range(0, 100000).Select(i => (float)i).ToArray();
            floats.Write(big, 0, 60000);
            var read = new float[100000];
            // 50000 of the 60000 floats are read, so 10000 remain; adding 40000 gives the 50000
            // checked below.
            Assert.Equal(50000, floats.Read(read, 0, 50000));
            floats.Write(big, 60000, 40000);
            Assert.Equal(50000, floats.Available);
            // A read asking for 60000 returns only the 50000 available, and the full 0 to 99999
            // sequence must come out in order.
            Assert.Equal(50000, floats.Read(read, 50000, 60000));
            Assert.Equal(big, read);
        }

        [Fact]
        public void SynconizedFifoWakesWaitersOnWriteAndStopWait()
        {
            var fifo = new SynconizedFifo();
            var available = -1;
            // WaitAvailable blocks the waiter until data arrives and returns how much is there.
            var waiter = new Thread(() => available = fifo.WaitAvailable());
            waiter.Start();
            // The pause lets the waiter block before the write wakes it.
            Thread.Sleep(100);
            fifo.Write(new float[] { 1, 2, 3 }, 0, 3);
            Assert.True(waiter.Join(5000));
            Assert.Equal(3, available);
            var read = new float[3];
            Assert.Equal(3, fifo.Read(read, 0, 3));
            Assert.Equal(new float[] { 1, 2, 3 }, read);

            waiter = new Thread(() => available = fifo.WaitAvailable());
            waiter.Start();
            Thread.Sleep(100);
            // StopWait releases the blocked waiter with 0.
            fifo.StopWait();
            Assert.True(waiter.Join(5000));
            Assert.Equal(0, available);
            fifo.Write(new float[] { 4 }, 0, 1);
            // Even with a sample written, WaitAvailable returns 0 at once after StopWait.
            Assert.Equal(0, fifo.WaitAvailable());
        }
    }
}
