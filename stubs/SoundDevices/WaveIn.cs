// STAND-IN for NAudio.WinMM's WaveIn: no microphone exists here. It plays the WAV file named
// by STUB_MIC_WAV (silence when unset), converted to the WaveFormat set on it, in 100 ms buffers
// paced in real time, then silence. Deleting that file while recording loses the device.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using NAudio.Wave.SampleProviders;

namespace NAudio.Wave
{
    public class WaveIn : IDisposable
    {
        private readonly SynchronizationContext _context;
        private readonly int _threadId = Thread.CurrentThread.ManagedThreadId;
        private readonly object _lock = new object();
        private bool _recording;
        private int _generation;

        public WaveIn() : this(IntPtr.Zero)
        {
        }

        /// <summary>The window handle is not used: events come on the creating thread.</summary>
        public WaveIn(IntPtr windowHandle)
        {
            _context = SynchronizationContext.Current;
            WaveFormat = new WaveFormat(8000, 16, 1);
        }

        public WaveFormat WaveFormat { get; set; }

        public int DeviceNumber { get; set; }

        public event EventHandler<WaveInEventArgs> DataAvailable;

        public event EventHandler<StoppedEventArgs> RecordingStopped;

        public event Action DeviceDisappeared;

        /// <summary>One device, or none while STUB_MIC_WAV names a file that does not exist.</summary>
        public static int DeviceCount => StubDevice.MicFile == null || File.Exists(StubDevice.MicFile) ? 1 : 0;

        public static WaveInCapabilities GetCapabilities(int devNumber)
        {
            var name = StubDevice.MicFile == null ? "Silence" : Path.GetFileNameWithoutExtension(StubDevice.MicFile);
            return new WaveInCapabilities(name, 1);
        }

        public void StartRecording()
        {
            lock (_lock)
            {
                if (_recording) return;
                _recording = true;
                var generation = ++_generation;
                new Thread(() => Deliver(generation, WaveFormat)) { IsBackground = true, Name = "Stub microphone" }.Start();
            }
        }

        public void StopRecording()
        {
            lock (_lock)
            {
                if (!_recording) return;
                _recording = false;
                _generation++;
                StubDevice.Raise(_context, _threadId, () => RecordingStopped?.Invoke(this, new StoppedEventArgs(null)));
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _recording = false;
                _generation++;
            }
        }

        private void Deliver(int generation, WaveFormat format)
        {
            var file = StubDevice.MicFile;
            WaveFileReader reader = null;
            try
            {
                IWaveProvider source = null;
                if (file != null && File.Exists(file))
                {
                    reader = new WaveFileReader(file);
                    // A WAVE_FORMAT_EXTENSIBLE file is read as the plain PCM or float format it stands for.
                    // The reader keeps that format as extra data; marshalling makes it a WaveFormatExtensible.
                    var pointer = WaveFormat.MarshalToPtr(reader.WaveFormat);
                    var standard = WaveFormat.MarshalFromPtr(pointer).AsStandardWaveFormat();
                    Marshal.FreeHGlobal(pointer);
                    source = Convert(new RawSourceWaveStream(reader, standard).ToSampleProvider(), format);
                }
                var bytesPerBuffer = StubDevice.BufferBytes(format);
                var clock = Stopwatch.StartNew();
                for (long n = 1; ; n++)
                {
                    var buffer = new byte[bytesPerBuffer];
                    var read = source == null ? 0 : source.Read(buffer, 0, buffer.Length);
                    if (read < buffer.Length) source = null;
                    StubDevice.WaitUntil(clock, n * 100);
                    lock (_lock)
                    {
                        if (!_recording || generation != _generation) return;
                        if (file != null && !File.Exists(file))
                        {
                            StubDevice.Raise(_context, _threadId, () => DeviceDisappeared?.Invoke());
                            return;
                        }
                        // A buffer still on its way when recording stops is dropped.
                        StubDevice.Raise(_context, _threadId, () =>
                        {
                            if (generation == _generation) DataAvailable?.Invoke(this, new WaveInEventArgs(buffer, buffer.Length));
                        });
                    }
                }
            }
            finally
            {
                reader?.Dispose();
            }
        }

        /// <summary>Resamples, remixes and encodes the file's samples to the format asked for.</summary>
        private static IWaveProvider Convert(ISampleProvider samples, WaveFormat format)
        {
            if (samples.WaveFormat.Channels == 2 && format.Channels == 1) samples = new StereoToMonoSampleProvider(samples);
            else if (samples.WaveFormat.Channels == 1 && format.Channels == 2) samples = new MonoToStereoSampleProvider(samples);
            if (samples.WaveFormat.SampleRate != format.SampleRate) samples = new WdlResamplingSampleProvider(samples, format.SampleRate);
            if (format.Encoding == WaveFormatEncoding.IeeeFloat) return new SampleToWaveProvider(samples);
            return new SampleToWaveProvider16(samples);
        }
    }

    public struct WaveInCapabilities
    {
        public WaveInCapabilities(string productName, int channels)
        {
            ProductName = productName;
            Channels = channels;
        }

        public string ProductName { get; }

        public int Channels { get; }
    }
}
