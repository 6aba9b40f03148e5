/*
 * Decodes an Ogg Vorbis file and plays a slice of it, acting as its own IWaveProvider. LoadFile
 * opens the reader and the output device, and the device then pulls samples through Read, which
 * stops supplying data at EndPosition. When the device stops, the position returns to
 * StartPosition and PlaybackStopped fires. LoadFile must come before Play, and Dispose frees both
 * and may be called again.
 */
using System;
using NAudio.Wave;
using OggVorbis;

namespace Pribenix.MicroRecorder.Controllers
{
    /// <summary>
    /// Plays the part of an ".ogg" file between StartPosition and EndPosition through the output
    /// device.
    /// </summary>
    public class AudioPlayer : IAudioPlayer, IWaveProvider
    {
        VorbisFileReader _reader;
        WaveOut _waveOut;

        /// <summary>
        /// Raised when playback stops, at EndPosition or by Stop.
        /// </summary>
        public event Action PlaybackStopped = () => { };

        public WaveFormat WaveFormat { get; private set; }

        public TimeSpan StartPosition { get; set; }

        public TimeSpan EndPosition { get; set; }

        public TimeSpan CurrentPosition
        {
            get { return _reader?.CurrentTime ?? TimeSpan.Zero; }
            set { if (_reader != null) _reader.CurrentTime = value; }
        }

        public void LoadFile(string path)
        {
            // Releases any reader and device from an earlier file before opening the new one.
            Dispose();
            _reader = new VorbisFileReader(path);
            // Read hands the reader's bytes to the device unchanged, under this float format with
            // the reader's rate and channels.
            WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(_reader.WaveFormat.SampleRate, _reader.WaveFormat.Channels);
            StartPosition = TimeSpan.Zero;
            EndPosition = _reader.TotalTime;
            _waveOut = new WaveOut();
            _waveOut.PlaybackStopped += (s, e) =>
            {
                // Rewinds so the next Play starts again from StartPosition.
                CurrentPosition = StartPosition;
                PlaybackStopped();
            };
            _waveOut.Init(this);
        }

        public void Play()
        {
            _waveOut?.Play();
        }

        public void Stop()
        {
            _waveOut?.Stop();
            CurrentPosition = StartPosition;
        }

        /// <summary>
        /// Reads the decoded samples, up to EndPosition; the output device pulls them.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            var reader = _reader;
            if (reader == null)
            {
                return 0;
            }
            var rate = WaveFormat.SampleRate;
            // Frames still allowed before EndPosition; at 44100 Hz with EndPosition 2 s and the
            // reader at 1.5 s this is 88200 - 66150 = 22050.
            var framesLeft = (long)(EndPosition.TotalSeconds * rate) - (long)(reader.CurrentTime.TotalSeconds * rate);
            // Cuts the request to whole frames, at most framesLeft and never below zero: with
            // BlockAlign 8, count 200000 gives 25000 frames, capped to 22050, so 176400 bytes. A
            // result of 0 ends the data the device pulls.
            count = (int)Math.Max(0, Math.Min(count / WaveFormat.BlockAlign, framesLeft)) * WaveFormat.BlockAlign;
            return count == 0 ? 0 : reader.Read(buffer, offset, count);
        }

        public void Dispose()
        {
            _waveOut?.Dispose();
            _waveOut = null;
            _reader?.Dispose();
            _reader = null;
        }
    }
}
