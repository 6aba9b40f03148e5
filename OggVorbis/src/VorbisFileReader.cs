/*
 * Decodes an Ogg Vorbis stream through interop wrappers into interleaved float samples. It is
 * exposed both as an NAudio WaveStream, whose byte reads are encoded by SampleConverter into the
 * stream's own WaveFormat, and as an ISampleProvider with an IEEE float format. The constructor
 * parses the three headers and, on seekable input, takes the length from the last granule
 * position. Reads then go from Read through ReadPacket and ReadPage to the sync layer and the
 * input stream. Read, SeekSample, Position and Dispose all lock _syncRoot, because they share the
 * page, packet and decoder state.
 */
using NAudio.Wave;
using OggVorbis.Interop;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace OggVorbis
{
    public class VorbisFileReader : WaveStream, ISampleStream, ISampleProvider
    {
        private readonly Stream _inputStream;
        private readonly object _syncRoot = new object();
        private string _filename;
        private WaveFormat _waveFormat;
        /// <summary>
        /// Playback position in frames (samples per channel), matching Ogg granule positions.
        /// </summary>
        private long _currentSample;
        private OggSync _sync;
        private OggPage _page;
        private OggPacket _packet;
        private OggStream _stream;
        private VorbisInfo _vorbis;
        private VorbisComment _comments;
        private VorbisDsp _dsp;
        private VorbisBlock _block;
        private bool _disposed;
        /// <summary>
        /// Serial number of the first page; ReadPage accepts only pages of this logical stream.
        /// </summary>
        private int _serialNo;
        public VorbisFileReader(Stream inputStream) 
        {
            _inputStream = inputStream;
            try
            {
                ReadHeader();
            }
            catch
            {
                // A stream that is not Ogg Vorbis is closed with what was built for it.
                Close();
                throw;
            }
        }
        /// <summary>
        /// The file is opened for shared reading before the chained constructor parses the headers,
        /// so _filename is set only if parsing succeeds.
        /// </summary>
        public VorbisFileReader(string filename) : this(new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            _filename = filename;
        }

        /// <summary>
        /// Length and Position are byte offsets in the input, not sample counts.
        /// </summary>
        public override long Length => _inputStream.Length;

        public long SampleCount { get; private set; }

        public override WaveFormat WaveFormat => _waveFormat;

        public Dictionary<string, string> Headers { get; private set; }

        public override long Position
        {
            get { return _inputStream.Position; }
            // Moving the byte position drops buffered sync and stream data, so decoding resumes at
            // the next page found after the new offset; _currentSample is not changed.
            set
            {
                lock (_syncRoot)
                {
                    _inputStream.Position = value;
                    _sync.Reset();
                    _stream.Reset();
                }
            }
        }

        public override TimeSpan CurrentTime
        {
            // Frames to ticks; e.g. 44100 frames at 44100 Hz gives 10,000,000 ticks, which is one
            // second.
            get { return TimeSpan.FromTicks(_currentSample * TimeSpan.TicksPerSecond / WaveFormat.SampleRate); }
            set { SeekSample(value.Ticks * WaveFormat.SampleRate / TimeSpan.TicksPerSecond); }
        }

        /// <summary>
        /// SampleCount stays 0 when the input cannot seek or no granule position was found, and
        /// then this is zero.
        /// </summary>
        public override TimeSpan TotalTime { get { return TimeSpan.FromSeconds((double)SampleCount / WaveFormat.SampleRate); } }


        #region Methods

        private void ReadHeader()
        {
            IOgg ogg = VorbisInterop.DefaultOgg;
            IVorbis vorbis = VorbisInterop.DefaultVorbis;

            //Create structs
            _sync = new OggSync(ogg);
            _page = new OggPage(ogg);
            _packet = new OggPacket(vorbis);

            // Only the first 4096 bytes are fed in, so the first page must fit within them or the
            // input is rejected.
            var buffer = new byte[4096];
            int bytes = _inputStream.Read(buffer, 0, buffer.Length);

            // fill up first page
            _sync.Write(buffer, bytes);

            // read first which should be head page

            if (!_sync.PageOut(_page, 0))
            {
                throw new ArgumentException(@"Input does not appear to be an Ogg bitstream.");
            }

            _serialNo = _page.SerialNo;



            _stream = new OggStream(ogg, _serialNo);
            _vorbis = new VorbisInfo(vorbis);
            _comments = new VorbisComment(vorbis);

            _stream.PageIn(_page);

            // first header should have all info.
            if (!_stream.PacketOut(_packet))
            {
                throw new ArgumentException(@"Error reading initial header packet.");
            }

            if (!_packet.IsVorbisHeader())
            {
                throw new ArgumentException(@"This is not vorbis Stream");
            }


            // To find the length, pages are scanned from 65535 bytes before the end, and the last
            // positive granule position is kept until end of stream, a failed read or an
            // out-of-range value.
            if (_inputStream.CanSeek)
            {
                long lastGranulepos = -1;
                if (_inputStream.Length > 65535)
                {
                    Seek(-65535, SeekOrigin.End);
                }
                while (ReadPage(_page) && _page.Granulepos > 0 && _page.Granulepos < 315360000000000)
                {
                    lastGranulepos = _page.Granulepos;
                    if (_page.Eos)
                    {
                        break;
                    }
                }


                // If the tail held no usable page, the whole stream is scanned from the start,
                // this time also accepting granule position 0.
                if (lastGranulepos < 0)
                {
                    Seek(0, SeekOrigin.Begin);
                    while (ReadPage(_page) && _page.Granulepos >= 0 && _page.Granulepos < 315360000000000)
                    {
                        lastGranulepos = _page.Granulepos;
                        if (_page.Eos)
                        {
                            break;
                        }
                    }
                }

                if (lastGranulepos > 0)
                {
                    SampleCount = lastGranulepos;
                }

                // Rewinding to the start means that the loop below reads all three headers again,
                // including the identification header.
                Seek(0, SeekOrigin.Begin);
                _sync.Reset();
            }

            // A Vorbis stream starts with three headers: identification, comment and setup. Input
            // that cannot seek is not rewound, so its identification header, read above, goes in
            // first.
            if (!_inputStream.CanSeek)
                _vorbis.HeaderIn(_comments, _packet);
            // The third argument of ReadPacket is true here, so corrupt header data is allowed to
            // throw.
            for (var i = _inputStream.CanSeek ? 0 : 1; i < 3; ++i)
            {
                var packet = new OggPacket(vorbis);
                if (!ReadPacket(packet, true))
                {
                    throw new Exception("Invalid file");
                }

                _vorbis.HeaderIn(_comments, packet);
            }

            Headers = new Dictionary<string, string>();
            // Each comment is split at its first '=' only; e.g. "TITLE=A=B" becomes key "TITLE"
            // with value "A=B", a comment without '=' gets an empty value, and a later duplicate
            // key replaces an earlier one.
            foreach (var comment in _comments.ReadAll().Select(comment => comment.Split(new[] { '=' }, 2)))
            {
                Headers[comment[0]] = comment.Length > 1 ? comment[1] : string.Empty;
            }

            _waveFormat = new VorbisWaveFormat(_vorbis.Rate, _vorbis.Channels, _vorbis.BitrateUpper, _vorbis.BitrateNominal, _vorbis.BitrateLower);

            // The synthesis state can only be built once all three headers are in, and the block
            // is built from it.
            _dsp = new VorbisDsp(vorbis, _vorbis, false);
            _block = new VorbisBlock(vorbis, _dsp);

            _currentSample = 0;
        }


        /// <summary>
        /// Binary search over byte offsets for the page whose granule position reaches sample, then
        /// a linear page scan from the best offset found. Returns the frame position set, or
        /// SampleCount if the scan runs out of pages. Throws on input that cannot seek.
        /// </summary>
        public long SeekSample(long sample)
        {
            lock (_syncRoot)
            {
                if (!_inputStream.CanSeek)
                {
                    throw new InvalidOperationException("Can't seek in stream");
                }

                _sync.Reset();


                long half = Length / 2, length = half, start = 0;

                // Each probe reads the first page at or after the offset; if none is found,
                // SampleCount is used, which moves the search backwards. half shrinks by rounding
                // up, e.g. 500, 250, 125, 63; the search stops once it is 16 or less.
                while (half > 16)
                {
                    Seek(length, SeekOrigin.Begin);
                    _sync.Reset();

                    long granulepos = SampleCount;
                    if (ReadPage(_page))
                    {
                        granulepos = _page.Granulepos;
                    }

                    half = half / 2 + half % 2;

                    // start keeps the furthest probe whose page did not pass the target, so the
                    // linear scan below begins no later than the target page.
                    if (granulepos <= sample)
                    {
                        start = Math.Max(length, start);
                        length += half;
                    }
                    else
                    {
                        length -= half;

                    }

                    if (_page.Granulepos == sample)
                    {
                        break;
                    }

                }

                Seek(start, SeekOrigin.Begin);
                _sync.Reset();

                // An exact match restarts decoding without paging that page in. A page past the
                // target is paged in, and _currentSample keeps the granule position of the page
                // before it.
                while (ReadPage(_page))
                {
                    if (_page.Granulepos == sample)
                    {
                        _currentSample = _page.Granulepos;
                        _dsp.Restart();
                        return _currentSample;
                    }
                   

                    if (_page.Granulepos > sample)
                    {
                        _stream.PageIn(_page);
                        _dsp.Restart();
                        return _currentSample;
                    }
                    _currentSample = _page.Granulepos;
                }

                return SampleCount;
            }
        }

        private bool ReadPacket(OggPacket packet, bool throwOnCorrupt)
        {
            // Pages are pulled and fed to the stream until it yields a packet; false only when the
            // input is exhausted.
            while (!_stream.PacketOut(packet, throwOnCorrupt))
            {
                if (!ReadPage(_page))
                {
                    //EOF
                    return false;
                }

                _stream.PageIn(_page);
            }

            return true;
        }

        private bool ReadPage(OggPage page)
        {
            var buffer = new byte[1024];
            // The input is read 1024 bytes at a time until the sync layer assembles a full page;
            // false when the input returns 0 bytes.
            while (!_sync.PageOut(page, _serialNo))
            {
                int bytes = _inputStream.Read(buffer, 0, buffer.Length);
                if (bytes == 0)
                {
                    return false;
                }

                _sync.Write(buffer, bytes);
            }

            if (page.SerialNo != _serialNo)
            {
                throw new FormatException(@"bad serial no");
            }

            return true;
        }

        /// <summary>
        /// Runs once; the block goes before the synthesis state it was built from, and that goes
        /// before the info. The input stream is not closed here but in Close.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            lock (_syncRoot)
            {
                if (_disposed)
                {
                    return;
                }
                _disposed = true;
                _block?.Dispose();
                _dsp?.Dispose();
                _comments?.Dispose();
                _vorbis?.Dispose();
                _stream?.Dispose();
                _packet?.Dispose();
                _page?.Dispose();
                _sync?.Dispose();
            }
        }

        /// <summary>
        /// base.Close calls Dispose(true), so the native state is released before the input stream
        /// is closed.
        /// </summary>
        public override void Close()
        {
            base.Close();
            _inputStream.Close();
        }

        /// <summary>
        /// count is in bytes of WaveFormat's encoding: it is turned into a sample count, floats are
        /// decoded, and only those actually read are encoded. The return value is the byte count
        /// written; e.g. at 16 bits, 4096 bytes asks for 2048 samples.
        /// </summary>
        public override int Read(byte[] array, int offset, int count)
        {
            SampleConverter sampleConverter = new SampleConverter(WaveFormat);
            float[] samples = new float[sampleConverter.SamplesCount(count)];
            int totalRead = Read(samples, 0, samples.Length);
            return sampleConverter.ConvertSamples(samples, array, offset, totalRead);
        }

        public int Read(float[] samples, int offset, int count)
        {
            // Only whole frames are decoded; e.g. 1001 values for stereo becomes 1000.
            count -= count % _waveFormat.Channels;
            lock (_syncRoot)
            {
                if (_disposed)
                {
                    return 0;
                }

                int totalCount = 0;
                while (true)
                {

                    // Decoded PCM is first drained into samples after what this call has already
                    // written.
                    var pcmCount = _dsp.PcmOut(samples, _waveFormat.Channels, offset + totalCount, count);

                    totalCount += pcmCount;

                    count -= pcmCount;
                    if (count == 0)
                    {
                        _currentSample += totalCount / _waveFormat.Channels;
                        return totalCount;
                    }

                    var tryCount = 0;
                    var synthesized = false;
                    // When the drain comes up short, packets are fed until one synthesizes. Four
                    // packets that fail synthesis are tolerated, and reading a fifth throws
                    // OvEnotaudio.
                    while (ReadPacket(_packet, false))
                    {
                        if (tryCount++ > 3)
                        {
                            throw new VorbisException(VorbisInterop.OvEnotaudio);
                        }

                        if (_block.Synthesis(_packet))
                        {
                            _dsp.BlockIn(_block);
                            synthesized = true;
                            break;
                        }
                    }

                    // No packet was synthesized because the input ended, so a partial count, or 0
                    // at end of stream, is returned.
                    if (!synthesized)
                    {
                        break;
                    }
                }

                _currentSample += totalCount / _waveFormat.Channels;
                return totalCount;
            }
        }

        #endregion Methods

        /// <summary>
        /// Sample consumers always see 32-bit float at the stream's rate and channel count,
        /// whatever format the WaveStream side reports.
        /// </summary>
        WaveFormat ISampleProvider.WaveFormat => WaveFormat.CreateIeeeFloatWaveFormat(_waveFormat.SampleRate, _waveFormat.Channels);
    }
}
