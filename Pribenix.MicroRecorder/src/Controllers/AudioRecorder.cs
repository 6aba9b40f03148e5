/*
 * Records from a WaveIn device into a Vorbis file in the format held in _vFormat. It also writes
 * one byte per peak to a ".wd" file and raises OnUpdateBar for each peak. DataAvailable writes the
 * raw buffer and feeds every 4-byte sample to a SampleAggregator, and its MaximumCalculated event
 * writes the peak byte. StartRecord must run before data arrives, because it creates both writers.
 * StopRecording leaves closing them to RecordingStopped, except after a lost device, where it
 * closes them itself. Every event starts as an empty delegate, so Invoke never meets null.
 */
using System;
using NAudio.Wave;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using OggVorbis;
using System.Windows.Forms;
using System.Timers;

namespace Pribenix.MicroRecorder.Controllers
{
    public class AudioRecorder
    {
        public WaveIn waveSource;
        public VorbisFileWriter waveFile;
        private readonly string _recordFile;
        private FileStream _sampleDataWriter;
        public static int DeviceNumber = 0;
        private bool _isInErrorState = false;
        public event Action RecordStarted = () => { };
        public event Action RecordStopped = () => { };
        public event Action DriverDisappeared = () => { };
        public event Action DriverAvailable = () => { };

        readonly VorbisWaveFormat _vFormat = new VorbisWaveFormat(sampleRate: 44100, channels: 1);


        private SampleAggregator _sampleAggregator = new SampleAggregator();
        
        public event Action<MaxSampleEventArgs> OnUpdateBar = e => { };
        public AudioRecorder(string fileName, int deviceNumber = 0)
        {

            if (!fileName.EndsWith(".ogg"))
                fileName += ".ogg";
            _recordFile = fileName;

            waveSource = new WaveIn
            {
                WaveFormat = _vFormat,
                DeviceNumber = deviceNumber
            };

            waveSource.DataAvailable += WaveSource_DataAvailable;
            waveSource.RecordingStopped += WaveSource_RecordingStopped;
            waveSource.DeviceDisappeared += WaveSource_DeviceDisappeared;
            // With 44100 samples per second, 44100 / 20 = 2205 samples, one twentieth of a second
            // of audio.
            _sampleAggregator.NotificationCount = _vFormat.SampleRate / 20;

            _sampleAggregator.MaximumCalculated += _sampleAggregator_MaximumCalculated;
        }

        private void WaveSource_DeviceDisappeared()
        {
            // Set here so that DataAvailable drops incoming buffers and StopRecording closes the
            // files itself.
            _isInErrorState = true;

            // With RecordingStopped detached, the Vorbis file and peak stream stay open until
            // StopRecording closes them.
            waveSource.DataAvailable -= WaveSource_DataAvailable;
            waveSource.RecordingStopped -= WaveSource_RecordingStopped;

            waveFile.Flush();
            DriverDisappeared.Invoke();
        }

        /// <summary>
        /// Builds a timer that fires every 1000 ms and repeats, so Timer_Elapsed keeps checking for
        /// a device.
        /// </summary>
        private void InitWait()
        {
            var timer = new System.Timers.Timer
            {
                Interval = 1000,
                AutoReset = true,
                Enabled = true
            };
            timer.Elapsed += Timer_Elapsed;
            timer.Start();
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Nothing is rebuilt while no input device is present.
            if (WaveIn.DeviceCount == 0)
                return;
            // This uses the static DeviceNumber, not the number given to the constructor, and
            // takes a window handle from a new Form.
            waveSource = new WaveIn(new Form().Handle)
             {
                 WaveFormat = _vFormat,
                 DeviceNumber = DeviceNumber
             };
            waveSource.DataAvailable += WaveSource_DataAvailable;
            waveSource.RecordingStopped += WaveSource_RecordingStopped;
            waveSource.DeviceDisappeared += WaveSource_DeviceDisappeared;

          

            // Clearing the flag lets DataAvailable resume writing into the waveFile that is still
            // open.
            _isInErrorState = false;
            waveSource.StartRecording();
            DriverAvailable.Invoke();
        }

        private void _sampleAggregator_MaximumCalculated(object sender, MaxSampleEventArgs e)
        {
            UpdateBar(e);

            byte[] maximumSampleValueBuffer = new byte[1];
            // Scales the peak to one byte, e.g. 0.5 * 255 = 127.5, which the cast truncates to
            // 127.
            maximumSampleValueBuffer[0] = (byte)(e.MaxSample * 255);
            _sampleDataWriter.Write(maximumSampleValueBuffer, 0, 1);
        }

        private void UpdateBar(MaxSampleEventArgs e)
        {
            OnUpdateBar.Invoke(e);
        }

        internal void SetRecordingDevice(int devNum)
        {
            // This changes only the existing WaveIn and does nothing to the writers.
            waveSource.DeviceNumber = devNum;
        }

        public void StartRecord()
        {
            // The writer exists before capture starts, so the first DataAvailable has a file to
            // write to.
            waveFile = new VorbisFileWriter(_recordFile, _vFormat, continueFromEnd:false);

            waveSource?.StartRecording();
            // "answer1.ogg" gives "answer1.wd"; only the extension changes, not the folders.
            _sampleDataWriter = new FileStream(Path.ChangeExtension(_recordFile, ".wd"), FileMode.Create, FileAccess.Write);
            RecordStarted.Invoke();
        }
      
        public void StopRecording()
        {
          
            // Stopping finishes asynchronously; the files are closed in
            // WaveSource_RecordingStopped. A lost device raises nothing, so they are closed here.
            if (_isInErrorState && waveFile != null)
                WaveSource_RecordingStopped(this, new StoppedEventArgs());
            // Null-conditional because WaveSource_RecordingStopped sets waveSource to null.
            waveSource?.StopRecording();
           
        }

        /// <summary>
        /// Releases the device first, then flushes and closes the Vorbis file and the peak stream,
        /// and finally raises RecordStopped.
        /// </summary>
        private void WaveSource_RecordingStopped(object sender, StoppedEventArgs e)
        {

            if (waveSource != null)
            {
                waveSource.Dispose();
                waveSource = null;
            }

            if (waveFile != null)
            {
                waveFile.Flush();
                waveFile.Dispose();
                waveFile = null;
            }

            _sampleDataWriter.Flush();
            _sampleDataWriter.Dispose();

            RecordStopped.Invoke();
        }

        private void WaveSource_DataAvailable(object sender, WaveInEventArgs e)
        {
            if (_isInErrorState)
                return;

            try
            {
                waveFile?.Write(e.Buffer, 0, e.BytesRecorded);
                waveFile?.Flush();
               
                // The buffer is read as 4-byte floats, so 8820 bytes yield 2205 samples.
                for (int i = 0; i < e.BytesRecorded; i += 4)
                {
                    float sample = BitConverter.ToSingle(e.Buffer, i);
                    _sampleAggregator.Add(sample);
                }
            }
            catch(Exception)
            {
                // Any failure while writing or reading samples is reported as a lost driver, but
                // _isInErrorState stays unchanged.
                DriverDisappeared.Invoke();
            }
           
        }

      
    }
}
