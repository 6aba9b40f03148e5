/*
 * Switches one file between recorder mode and player mode. In recorder mode the record button
 * starts an AudioRecorder that draws peak bars as it goes. When the recorder reports that it has
 * stopped, the control loads an AudioPlayer on the finished file. A timer updates the time label,
 * and during playback the waveform cursor. NewRecord deletes the file and returns to recorder
 * mode, and CloseAndFreeRecources stops both and also runs on dispose.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Pribenix.MicroRecorder.Controllers;
using Pribenix.MicroRecorder.Extensions;
using Pribenix.MicroRecorder.Model;

namespace Pribenix.MicroRecorder.Controls
{
    /// <summary>
    /// Records one ".ogg" file with its ".wd" peak file, and once it has a finished recording plays
    /// it back with its waveform.
    /// </summary>
    public partial class RecorderPlayerControl : UserControl
    {
        static string RecordingsFolder => Path.Combine(Application.StartupPath, "Recordings");

        readonly string _fileName;
        AudioRecorder _recorder;
        AudioPlayer _player;
        PlayerState _state = PlayerState.Stopped;
        DateTime _recordStartTime;
        int _deviceNumber;

        public event Action RecordStarted = () => { };
        public event Action RecordComplete = () => { };

        public PlayerMode PlayerMode { get; private set; }

        /// <summary>
        /// The test recording, "Recordings/testRecord.ogg" beside the program.
        /// </summary>
        public RecorderPlayerControl() : this("testRecord")
        {
        }

        /// <summary>
        /// An existing file is played; otherwise fileName is a bare recording name, recorded into
        /// "Recordings/fileName.ogg" beside the program.
        /// </summary>
        public RecorderPlayerControl(string fileName)
        {
            InitializeComponent();
            // An existing path is used as-is; otherwise "testRecord" becomes "<startup
            // folder>/Recordings/testRecord.ogg", and whether that file exists decides the mode.
            _fileName = File.Exists(fileName) ? fileName : Path.Combine(RecordingsFolder, fileName + ".ogg");
            if (File.Exists(_fileName))
            {
                LoadPlayer();
            }
            else
            {
                SwitchToRecorder();
            }
        }

        public void SetRecordingDevice(int deviceNumber)
        {
            _deviceNumber = deviceNumber;
        }

        /// <summary>
        /// Makes the control ready for a fresh recording of the same file, replacing the old one.
        /// </summary>
        public void NewRecord()
        {
            // The player, and with it its reader, is disposed before the file is deleted.
            CloseAndFreeRecources();
            ControlExtensions.SafeDeteleFile(_fileName);
            SwitchToRecorder();
        }

        public void ResetWaveForm()
        {
            pnlWaveform.ResetWaveForm();
        }

        /// <summary>
        /// Stops recording, keeping what was recorded, stops playback and frees the player.
        /// </summary>
        public void CloseAndFreeRecources()
        {
            // _recorder stays set here; OnRecordStopped clears it when the recorder reports the
            // stop.
            _recorder?.StopRecording();
            _player?.Stop();
            _player?.Dispose();
            _player = null;
            _state = PlayerState.Stopped;
        }

        void SwitchToRecorder()
        {
            PlayerMode = PlayerMode.Recorder;
            pnlWaveform.DetachWaveform();
            pnlWaveform.SetRecordTimeInSeconds(0);
            lblTime.Text = "00:00";
            btRecord.Text = "Запись";
            btRecord.Enabled = true;
            btPlay.Text = "Воспроизвести";
            btPlay.Enabled = false;
        }

        void LoadPlayer()
        {
            PlayerMode = PlayerMode.Player;
            _player = new AudioPlayer();
            _player.LoadFile(_fileName);
            _player.PlaybackStopped += OnPlaybackStopped;
            // The length is rounded up to whole seconds, so 12.3 s becomes 13, both for the label
            // (00:13) and for the waveform panel.
            var seconds = (int)Math.Ceiling(_player.EndPosition.TotalSeconds);
            pnlWaveform.DetachWaveform();
            pnlWaveform.LoadWaveform(_fileName);
            pnlWaveform.SetRecordTimeInSeconds(seconds);
            pnlWaveform.DrawUpdateCursorPosition(0, true);
            lblTime.Text = FormatTime(TimeSpan.FromSeconds(seconds));
            btRecord.Text = "Запись";
            btRecord.Enabled = false;
            btPlay.Text = "Воспроизвести";
            btPlay.Enabled = true;
        }

        void btRecord_Click(object sender, EventArgs e)
        {
            if (_state == PlayerState.Recording)
            {
                // A second press only asks the recorder to stop; the switch to player mode happens
                // in OnRecordStopped.
                _recorder.StopRecording();
                return;
            }
            pnlWaveform.ResetWaveForm();
            _recorder = new AudioRecorder(_fileName, _deviceNumber);
            // MaxSample is scaled from 0..1 to a byte: 0.5 gives (byte)127.5 = 127.
            _recorder.OnUpdateBar += bar => pnlWaveform.DrawUpdateWaveform((byte)(bar.MaxSample * 255));
            _recorder.RecordStopped += OnRecordStopped;
            // Taken before StartRecord so the label counts from the click.
            _recordStartTime = DateTime.Now;
            _recorder.StartRecord();
            _state = PlayerState.Recording;
            btRecord.Text = "Стоп";
            timer.Start();
            RecordStarted();
        }

        void OnRecordStopped()
        {
            // The recorder has closed its files: this recording is finished and kept.
            _recorder = null;
            _state = PlayerState.Stopped;
            timer.Stop();
            // The stop can arrive while the control is being disposed, so the player is loaded
            // only on a live control. RecordComplete still fires in either case.
            if (!IsDisposed && !Disposing)
            {
                LoadPlayer();
            }
            RecordComplete();
        }

        void btPlay_Click(object sender, EventArgs e)
        {
            if (_state == PlayerState.Playing)
            {
                // AudioPlayer.Stop leads to its PlaybackStopped event, and OnPlaybackStopped then
                // resets the state and button.
                _player.Stop();
                return;
            }
            _player.Play();
            _state = PlayerState.Playing;
            btPlay.Text = "Стоп";
            timer.Start();
        }

        void OnPlaybackStopped()
        {
            _state = PlayerState.Stopped;
            timer.Stop();
            // State and timer are reset first, because the stop may arrive after the control is
            // gone, when its child controls must not be touched.
            if (IsDisposed)
            {
                return;
            }
            btPlay.Text = "Воспроизвести";
            pnlWaveform.DrawUpdateCursorPosition(0, true);
        }

        void timer_Tick(object sender, EventArgs e)
        {
            if (_state == PlayerState.Recording)
            {
                lblTime.Text = FormatTime(DateTime.Now - _recordStartTime);
            }
            else if (_state == PlayerState.Playing && _player != null)
            {
                var position = _player.CurrentPosition;
                lblTime.Text = FormatTime(position);
                // The cursor moves by whole seconds: 3.9 s draws at 3.
                pnlWaveform.DrawUpdateCursorPosition((int)position.TotalSeconds, true);
            }
        }

        static string FormatTime(TimeSpan time)
        {
            // Minutes come from TotalMinutes, so times past an hour do not wrap: 75 min 5 s shows
            // as 75:05.
            return string.Format("{0:00}:{1:00}", (int)time.TotalMinutes, time.Seconds);
        }
    }
}
