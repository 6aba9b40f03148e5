// STAND-IN for NAudio.WinMM's WaveOut: no sound card exists here. It pulls the provider at the
// provider's own byte rate in real time and appends what it plays to the WAV file named by
// STUB_SPEAKER_WAV, when that is set.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace NAudio.Wave
{
    public class WaveOut : IWavePlayer
    {
        private readonly SynchronizationContext _context;
        private readonly int _threadId = Thread.CurrentThread.ManagedThreadId;
        private readonly object _lock = new object();
        private IWaveProvider _provider;
        private int _generation;

        public WaveOut()
        {
            _context = SynchronizationContext.Current;
        }

        public event EventHandler<StoppedEventArgs> PlaybackStopped;

        public PlaybackState PlaybackState { get; private set; }

        /// <summary>
        /// Volume is kept but never applied to the samples here, unlike NAudio's WaveOut, which
        /// sets the device volume.
        /// </summary>
        public float Volume { get; set; } = 1f;

        public WaveFormat OutputWaveFormat => _provider?.WaveFormat;

        public void Init(IWaveProvider waveProvider)
        {
            _provider = waveProvider;
        }

        public void Play()
        {
            lock (_lock)
            {
                if (PlaybackState == PlaybackState.Playing) return;
                PlaybackState = PlaybackState.Playing;
                var generation = ++_generation;
                new Thread(() => Pull(generation)) { IsBackground = true, Name = "Stub speaker" }.Start();
            }
        }

        /// <summary>
        /// Pause throws in this stub; NAudio's WaveOut pauses playback, and Play resumes it.
        /// </summary>
        public void Pause()
        {
            throw new NotSupportedException("The stand-in speaker does not pause.");
        }

        public void Stop()
        {
            lock (_lock)
            {
                if (PlaybackState == PlaybackState.Stopped) return;
                Stopped();
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _generation++;
                PlaybackState = PlaybackState.Stopped;
            }
        }

        /// <summary>Called under the lock: ends the current playback and raises PlaybackStopped once.</summary>
        private void Stopped()
        {
            _generation++;
            PlaybackState = PlaybackState.Stopped;
            StubDevice.Raise(_context, _threadId, () => PlaybackStopped?.Invoke(this, new StoppedEventArgs(null)));
        }

        private void Pull(int generation)
        {
            var format = _provider.WaveFormat;
            using (var speaker = OpenSpeaker(format))
            {
                var buffer = new byte[StubDevice.BufferBytes(format)];
                var clock = Stopwatch.StartNew();
                for (long n = 1; ; n++)
                {
                    lock (_lock)
                    {
                        if (generation != _generation) return;
                    }
                    var read = _provider.Read(buffer, 0, buffer.Length);
                    lock (_lock)
                    {
                        if (generation != _generation) return;
                        speaker?.Write(buffer, 0, read);
                        speaker?.Flush();
                        if (read == 0)
                        {
                            Stopped();
                            return;
                        }
                    }
                    StubDevice.WaitUntil(clock, n * 100);
                }
            }
        }

        /// <summary>Opens the speaker file, keeping what it already holds in the same format.</summary>
        private static WaveFileWriter OpenSpeaker(WaveFormat format)
        {
            var file = StubDevice.SpeakerFile;
            if (file == null) return null;
            // A plain format, so that a subclass's extra fields do not reach the file's header.
            format = format.Encoding == WaveFormatEncoding.IeeeFloat
                ? WaveFormat.CreateIeeeFloatWaveFormat(format.SampleRate, format.Channels)
                : new WaveFormat(format.SampleRate, format.BitsPerSample, format.Channels);
            var before = new byte[0];
            if (File.Exists(file))
            {
                using (var old = new WaveFileReader(file))
                {
                    if (old.WaveFormat.Equals(format))
                    {
                        before = new byte[old.Length];
                        Array.Resize(ref before, old.Read(before, 0, before.Length));
                    }
                }
            }
            var writer = new WaveFileWriter(file, format);
            writer.Write(before, 0, before.Length);
            return writer;
        }
    }
}
