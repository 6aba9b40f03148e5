/*
 * Fills the combo box with the wave-in devices and restores the saved choice. A WaveIn capture on
 * the selected device feeds 16-bit samples into a SampleAggregator, and each maximum it reports
 * moves lblPositioner inside pnlIndicator as a level meter. Changing the selection restarts
 * capture on the new device, copies the index to AudioRecorder.DeviceNumber, and passes it to the
 * recorder/player control. Saving demands a test recording unless an earlier one exists, then
 * stores the index in the user settings. _inInitContext is true while the constructor runs, so
 * restoring the saved device does not start a new test record.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using Pribenix.MicroRecorder.Model;
using Pribenix.MicroRecorder.Controllers;
using NAudio.Wave;

namespace Pribenix.MicroRecorder.Controls {
    public partial class DeviceSelectorDialog : Form {
        private SampleAggregator _sampleAggregator = new SampleAggregator();
        WaveIn _wavein;

        public DeviceSelectorDialog() {
            InitializeComponent();
            GetRecordingDevices();
            
            // This WaveIn takes the form's window handle, which NAudio uses for window-message
            // callbacks, so DataAvailable runs on the UI thread. The meter handlers can therefore
            // touch controls directly.
            _wavein = new WaveIn(this.Handle);
            _wavein.DataAvailable += new EventHandler<WaveInEventArgs>(_wavein_DataAvailable);
            _sampleAggregator.NotificationCount = 2205;
            _sampleAggregator.MaximumCalculated += new EventHandler<MaxSampleEventArgs>(_sampleAggregator_MaximumCalculated);

            this.Closing += new CancelEventHandler(DeviceSelectorDialog_Closing);


            recorderPlayerControl1.RecordStarted += () => { llNewTestRecord.Enabled = false; };
            recorderPlayerControl1.RecordComplete += () => { llNewTestRecord.Enabled = true; };
            SelectSavedDevice();
            // It is cleared only after SelectSavedDevice, so only selection changes made by the
            // user call NewRecord.
            _inInitContext = false;
        }

        private void SelectSavedDevice() {
            int deviceNumber = Properties.Settings.Default.DeviceNumber;
            // A saved index beyond the list leaves nothing selected and _canSkipTesting false. For
            // example, with DeviceNumber 2 and two devices, Count 2 < 3 returns here.
            if (cbDevicesList.Items.Count < deviceNumber + 1) return;
            // Setting the index raises SelectedIndexChanged, which starts the meter's capture.
            cbDevicesList.SelectedIndex = deviceNumber;
            if (File.Exists(Path.Combine(Application.StartupPath, "Recordings", "testRecord.ogg"))) _canSkipTesting = true;
        }

        void DeviceSelectorDialog_Closing(object sender, CancelEventArgs e) {
            recorderPlayerControl1.CloseAndFreeRecources();
            // The level meter's capture ends with the dialog, whichever way it closes.
            _wavein.Dispose();
        }

        void _sampleAggregator_MaximumCalculated(object sender, MaxSampleEventArgs e) {
            // The 128-pixel label slides up by the maximum's share of the 128-pixel panel. For
            // example, MaxSample 0.25 gives y = 96, leaving a 32-pixel bar showing at the bottom.
            lblPositioner.Location = new Point(0, 128 - (int)(e.MaxSample * 128));
        }

        void _wavein_DataAvailable(object sender, WaveInEventArgs e) {
            for (int index = 0; index < e.BytesRecorded; index += 2) {
                // Each byte pair is read as a little-endian signed 16-bit sample. Dividing by
                // 32768 scales it to about -1..1.
                short sample = (short)((e.Buffer[index + 1] << 8) |
                                        e.Buffer[index + 0]);
                float sample32 = sample / 32768f;
                
                _sampleAggregator.Add(sample32);

            }
        }

        private void GetRecordingDevices() {
            int waveInDevices = WaveIn.DeviceCount;
            for (int waveInDevice = 0; waveInDevice < waveInDevices; waveInDevice++) {
                WaveInCapabilities deviceInfo = WaveIn.GetCapabilities(waveInDevice);
                cbDevicesList.Items.Add(string.Format("{0}: {1}, {2} channels",
                    waveInDevice, deviceInfo.ProductName, deviceInfo.Channels));
            }
        }

       

        private void cbDevicesList_SelectedIndexChanged(object sender, EventArgs e) {
            // The index is -1 when the selection is cleared.
            if (cbDevicesList.SelectedIndex < 0) return;

            recorderPlayerControl1.Enabled = true;

            if (!_inInitContext) {
                recorderPlayerControl1.NewRecord();
            }

            // Capture is stopped before DeviceNumber changes, so the new number is set while the
            // device is idle.
            _wavein.StopRecording();

            _wavein.DeviceNumber = AudioRecorder.DeviceNumber = cbDevicesList.SelectedIndex;
            _wavein.StartRecording();

            recorderPlayerControl1.SetRecordingDevice(cbDevicesList.SelectedIndex);
        }


        private void llNewTestRecord_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            recorderPlayerControl1.ResetWaveForm();

            recorderPlayerControl1.NewRecord();
        }

        private bool _inInitContext = true;
        private bool _canSkipTesting = false;

        private void btSaveAndBegin_Click(object sender, EventArgs e) {
            if (cbDevicesList.SelectedIndex < 0) {
                MessageBox.Show("Не выбрано устройство записи");
                return;
            }

            // With a saved device and an existing test file, the user may skip testing; answering
            // No keeps the dialog open. Otherwise a control still in Recorder mode means no test
            // was made.
            if (_canSkipTesting) {
                if (MessageBox.Show(this, "Пропустить проверку аудиооборудования?","?",MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1 ) == System.Windows.Forms.DialogResult.No) return;
            } else if (recorderPlayerControl1.PlayerMode == PlayerMode.Recorder) {
                MessageBox.Show("Не произведена тестовая запись");
                return;
            }
            try {
                // DialogResult is set before Close so the caller sees OK.
                DialogResult = System.Windows.Forms.DialogResult.OK;
                _wavein.StopRecording();
                Properties.Settings.Default.DeviceNumber = cbDevicesList.SelectedIndex;
                Properties.Settings.Default.Save();
                Close();
                this.Dispose();
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                
            }
        }

        private void btCancel_Click(object sender, EventArgs e) {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Close();
            this.Dispose();
        }
    }
}
