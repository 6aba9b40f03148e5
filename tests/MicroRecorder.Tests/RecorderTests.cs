using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NAudio.Wave;
using Pribenix.MicroRecorder;
using Pribenix.MicroRecorder.Audio;
using Pribenix.MicroRecorder.Controllers;
using Pribenix.MicroRecorder.Controls;
using Pribenix.MicroRecorder.Model;
using Pribenix.MicroRecorder.Properties;
using Xunit;

namespace MicroRecorder.Tests
{
    public class RecorderTests
    {
        /// <summary>
        /// Reads a whole WAV file back as floats, keeping only as many samples as the sample
        /// provider actually returned.
        /// </summary>
        static float[] Speaker(string path)
        {
            using (var reader = new WaveFileReader(path))
            {
                var samples = reader.ToSampleProvider();
                var all = new float[reader.SampleCount];
                var read = samples.Read(all, 0, all.Length);
                return all.Take(read).ToArray();
            }
        }

        /// <summary>
        /// Each call gives playback a new temp WAV path through STUB_SPEAKER_WAV, so a test reads
        /// back only what its own playback wrote.
        /// </summary>
        static string UseSpeaker()
        {
            var speaker = Path.Combine(Path.GetTempPath(), "speaker-" + Guid.NewGuid() + ".wav");
            Environment.SetEnvironmentVariable("STUB_SPEAKER_WAV", speaker);
            return speaker;
        }

        /// <summary>
        /// The same button starts and stops recording. The switch to Player mode can come after the
        /// second click, so the wait pumps messages until it happens.
        /// </summary>
        static void Record(RecorderPlayerControl control, int milliseconds)
        {
            Ui.Click(control, "btRecord");
            Ui.Wait(milliseconds);
            Ui.Click(control, "btRecord");
            Ui.Pump(() => control.PlayerMode == PlayerMode.Player);
        }

        [Fact]
        public void SavingProviderPassesAudioThroughAndSavesIt()
        {
            var file = Path.GetTempFileName();
            // One second of a 500 Hz tone at 16 kHz, 16-bit mono: 16000 samples of 2 bytes, 32000
            // bytes in all.
            var format = new WaveFormat(16000, 16, 1);
            var pcm = new byte[16000 * 2];
            for (var i = 0; i < 16000; i++)
                BitConverter.GetBytes((short)(8000 * Math.Sin(2 * Math.PI * 500 * i / 16000))).CopyTo(pcm, i * 2);
            var saving = new SavingOggPrivider(new RawSourceWaveStream(new MemoryStream(pcm), format), file);
            Assert.Equal(format, saving.WaveFormat);
            var passed = new MemoryStream();
            var buffer = new byte[3200];
            int read;
            while ((read = saving.Read(buffer, 0, buffer.Length)) > 0) passed.Write(buffer, 0, read);
            // Passing through must leave the audio byte for byte as it was.
            Assert.Equal(pcm, passed.ToArray());
            Assert.Equal(0, saving.Read(buffer, 0, 0));
            var audio = Ui.Decode(file);
            // The saved file decodes to exactly the 16000 samples that passed through.
            Assert.Equal(16000, audio.Length);
            Assert.InRange(Ui.Frequency(audio, 16000), 495, 505);
            File.Delete(file);
        }

        [Fact]
        public void DeviceDialogTestsTheMicrophoneAndChecksBeforeBeginning()
        {
            Ui.Run(() =>
            {
                // Ten seconds of a 500 Hz tone, long enough to last through the whole dialog.
                var mic = Ui.Prepare(10, 500);
                var test = Path.Combine(Ui.Recordings, "testRecord.ogg");
                // With the microphone WAV pointing at a file that does not exist, the dialog
                // reports that no device is chosen.
                Environment.SetEnvironmentVariable("STUB_MIC_WAV", mic + ".missing");
                using (var dialog = new DeviceSelectorDialog())
                using (var dialogs = new Dialogs(DialogResult.OK))
                {
                    dialog.Show();
                    Ui.Click(dialog, "btSaveAndBegin");
                    // Pumps until the one queued answer has been given to the message box.
                    Ui.Pump(() => dialogs.Done);
                    Assert.Equal("Не выбрано устройство записи", dialogs.Shown.Single());
                }

                Environment.SetEnvironmentVariable("STUB_MIC_WAV", mic);
                var dialog2 = new DeviceSelectorDialog();
                dialog2.Show();
                var devices = Ui.Get<ComboBox>(dialog2, "cbDevicesList");
                // The only device is listed by index, the WAV's name and its channel count.
                Assert.Equal(new object[] { "0: " + Path.GetFileNameWithoutExtension(mic) + ", 1 channels" }, devices.Items.Cast<object>());
                Assert.Equal(0, devices.SelectedIndex);
                var meter = Ui.Get<Label>(dialog2, "lblPositioner");
                Ui.Pump(() => meter.Top < 80);

                using (var dialogs = new Dialogs(DialogResult.OK))
                {
                    Ui.Click(dialog2, "btSaveAndBegin");
                    Ui.Pump(() => dialogs.Done);
                    // Even with a device chosen, the dialog refuses to go on until a test record
                    // exists.
                    Assert.Equal("Не произведена тестовая запись", dialogs.Shown.Single());
                }

                var control = Ui.Get<RecorderPlayerControl>(dialog2, "recorderPlayerControl1");
                var newRecord = Ui.Get<LinkLabel>(dialog2, "llNewTestRecord");
                Ui.Click(control, "btRecord");
                // A new test record cannot be asked for while one is being made.
                Assert.False(newRecord.Enabled);
                Ui.Wait(1500);
                Ui.Click(control, "btRecord");
                Ui.Pump(() => control.PlayerMode == PlayerMode.Player);
                Assert.True(newRecord.Enabled);
                // The test record is 44.1 kHz and carries the microphone's 500 Hz tone.
                Assert.InRange(Ui.Frequency(Ui.Decode(test), 44100), 490, 510);
                // The .wd file beside the recording is the one the waveform panel loads.
                Assert.True(File.Exists(Path.Combine(Ui.Recordings, "testRecord.wd")));

                var speaker = UseSpeaker();
                Ui.Click(control, "btPlay");
                // The Play button's caption going back to its idle text marks the end of playback.
                Ui.Pump(() => Ui.Get<Button>(control, "btPlay").Text == "Воспроизвести");
                var played = Speaker(speaker);
                // Up to 4410 samples, a tenth of a second, may go unplayed.
                Assert.InRange(played.Length, Ui.Decode(test).Length - 4410, Ui.Decode(test).Length);
                Assert.InRange(Ui.Frequency(played, 44100), 490, 510);

                // The handler is called directly with null arguments, so it must not use its event
                // args.
                Ui.Call(dialog2, "llNewTestRecord_LinkClicked", newRecord, null);
                Assert.Equal(PlayerMode.Recorder, control.PlayerMode);
                Assert.False(File.Exists(test));
                // Records again, since a new test record deletes the file and Save and begin needs
                // one.
                Record(control, 500);

                // The 5 written here must be overwritten on save. Reload then shows that index 0,
                // the selected device, was stored.
                Settings.Default.DeviceNumber = 5;
                Ui.Click(dialog2, "btSaveAndBegin");
                Assert.Equal(DialogResult.OK, dialog2.DialogResult);
                Assert.True(dialog2.IsDisposed);
                Settings.Default.Reload();
                Assert.Equal(0, Settings.Default.DeviceNumber);

                var dialog3 = new DeviceSelectorDialog();
                dialog3.Show();
                var meterDevice = Ui.Get<WaveIn>(dialog3, "_wavein");
                // A new dialog starts the level meter's capture as soon as it is shown.
                Assert.True(Ui.Get<bool>(meterDevice, "_recording"));
                Ui.Click(dialog3, "btCancel");
                Assert.Equal(DialogResult.Cancel, dialog3.DialogResult);
                // Cancel keeps the test record.
                Assert.True(File.Exists(test));
                // Cancel ends the level meter's capture.
                Assert.False(Ui.Get<bool>(meterDevice, "_recording"));

                // An empty test record is deleted too, as a new test record does.
                File.WriteAllBytes(test, new byte[0]);
                // The delete runs on a pool thread with a 5 s limit, so a hang fails here rather
                // than at Run's 120 s timeout.
                Assert.True(System.Threading.Tasks.Task.Run(() => Pribenix.MicroRecorder.Extensions.ControlExtensions.SafeDeteleFile(test)).Wait(5000));
                Assert.False(File.Exists(test));
            });
        }
    
        /// <summary>
        /// The form's current player control. It is null once the session has ended.
        /// </summary>
        static RecorderPlayerControl Current(MainForm form)
        {
            return Ui.Get<RecorderPlayerControl>(form, "_currentPlayerControl");
        }

        static string[] Listed(MainForm form)
        {
            return Ui.Get<FlowLayoutPanel>(form, "flpRecordedStuds").Controls.Cast<Control>().Select(c => c.Text).ToArray();
        }

        [Fact]
        public void AnswersAreRecordedPerParticipantBesideTheStream()
        {
            Ui.Run(() =>
            {
                // A 700 Hz microphone tone, long enough for two answers.
                Ui.Prepare(30, 700);
                ProgramTests.WithForm(false, form =>
                {
                    ProgramTests.BeginRecording(form);
                    var first = Current(form);
                    Assert.Equal(PlayerMode.Recorder, first.PlayerMode);
                    Assert.Equal("Запись ответа участника №000001", Ui.Get<Label>(form, "lblRecordNumberMain").Text);
                    var next = Ui.Get<Button>(form, "btEndCurrentAndMoveToNext");
                    Assert.True(next.Visible);
                    Assert.False(next.Enabled);

                    Ui.Click(first, "btRecord");
                    Assert.False(Ui.Get<Button>(form, "btBeginExam").Enabled);
                    Ui.Wait(1000);
                    Ui.Click(first, "btRecord");
                    Ui.Pump(() => first.PlayerMode == PlayerMode.Player);
                    // Answer files are named by today's date and end in the six-digit participant
                    // number.
                    var name = string.Format("{0:yyyy.MM.dd}-000123-0045-000001", DateTime.Now);
                    Assert.InRange(Ui.Frequency(Ui.Decode(Path.Combine(Ui.Recordings, name + ".ogg")), 44100), 690, 710);
                    Assert.True(File.Exists(Path.Combine(Ui.Recordings, name + ".wd")));
                    Assert.Equal(new[] { "Ответ участника №000001" }, Listed(form));
                    // Starting the exam is disabled while an answer records and enabled again once
                    // it is finished.
                    Assert.True(next.Enabled && Ui.Get<Button>(form, "btBeginExam").Enabled);

                    // A finished answer moves on without asking.
                    using (var dialogs = new Dialogs())
                    {
                        next.PerformClick();
                        // Gives a confirmation, if one were shown, time to open.
                        Ui.Wait(200);
                        Assert.Empty(dialogs.Shown);
                    }
                    var second = Current(form);
                    Assert.True(first.IsDisposed);
                    Assert.Equal(PlayerMode.Recorder, second.PlayerMode);

                    // An answer still recording is kept when the operator refuses to move on ...
                    Ui.Click(second, "btRecord");
                    Ui.Wait(500);
                    using (var dialogs = new Dialogs(DialogResult.No))
                    {
                        // Called directly to get the confirmation while the second answer is still
                        // recording.
                        Ui.Call(form, "TryMoveToNextRecord");
                        Assert.StartsWith("Текущая запись ответа ещё не завершена!", dialogs.Shown.Single());
                    }
                    Assert.Same(second, Current(form));
                    Assert.Equal(PlayerMode.Recorder, second.PlayerMode);

                    // ... and finished and saved when the operator agrees.
                    using (var dialogs = new Dialogs(DialogResult.Yes))
                    {
                        Ui.Call(form, "TryMoveToNextRecord");
                        Assert.Single(dialogs.Shown);
                    }
                    Assert.True(second.IsDisposed);
                    Assert.Equal(new[] { "Ответ участника №000001", "Ответ участника №000002" }, Listed(form));
                    Assert.True(File.Exists(Path.Combine(Ui.Recordings, name.Replace("000001", "000002") + ".ogg")));
                    // Once the second answer is saved, the recorder for the third is already up.
                    Assert.Equal("Запись ответа участника №000003", Ui.Get<Label>(form, "lblRecordNumberMain").Text);
                    Assert.Equal(PlayerMode.Recorder, Current(form).PlayerMode);

                    ProgramTests.EndRecording(form);
                    Assert.Null(Current(form));
                    // The whole session also leaves a single stream recording.
                    Assert.Single(Directory.GetFiles(Ui.Recordings, "*-stream-*.ogg"));
                    Assert.Equal(2, Listed(form).Length);

                    // After the session, an answer in the list plays.
                    var link = Ui.Get<FlowLayoutPanel>(form, "flpRecordedStuds").Controls.Cast<LinkLabel>().First();
                    // OnLinkClicked is protected, so it is reached by reflection.
                    Ui.Call(link, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(link.Links[0]));
                    Assert.Equal(PlayerMode.Player, Current(form).PlayerMode);
                    Assert.Equal("Запись ответа участника №000001", Ui.Get<Label>(form, "lblRecordNumberMain").Text);
                });
            });
        }

        [Fact]
        public void ARecordingFromTheListPlaysWithItsWaveformAndCursor()
        {
            Ui.Run(() =>
            {
                Ui.Prepare();
                // The stream file name carries the start and end times that the label shows.
                var ogg = Path.Combine(Ui.Recordings, "2019.02.13-000123-0045-stream-093000-101500.ogg");
                Ui.MakeOgg(ogg, 2.5);
                // Fifty peaks rising from 0 to 245 in steps of 5.
                File.WriteAllBytes(ogg.Replace(".ogg", ".wd"), Enumerable.Range(0, 50).Select(i => (byte)(i * 5)).ToArray());
                var speaker = UseSpeaker();
                ProgramTests.WithForm(true, form =>
                {
                    var link = Ui.Get<FlowLayoutPanel>(form, "flpRecordedStuds").Controls.Cast<LinkLabel>().Single();
                    Ui.Call(link, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(link.Links[0]));
                    var player = Current(form);
                    Assert.Equal(PlayerMode.Player, player.PlayerMode);
                    Assert.Equal("Потоковая запись 09:30:00-10:15:00", Ui.Get<Label>(form, "lblRecordNumberMain").Text);
                    var waveform = Ui.Get<RealUpdatePanel>(player, "pnlWaveform");
                    var peaks = Ui.Get<byte[]>(waveform, "_buffer");
                    // Stretched over the visible width, the rising peaks still reach 200 or more.
                    Assert.True(peaks.Take(waveform.Width).Max() >= 200);
                    // 2.5 s of audio counts as 3 seconds, so a part second counts as a whole one.
                    Assert.Equal(3, Ui.Get<int>(waveform, "_totalSeconds"));

                    Ui.Click(player, "btPlay");
                    // The cursor must move during playback and be back at 0 after it ends.
                    Ui.Pump(() => Ui.Get<int>(waveform, "_cursorPosition") >= 1);
                    Ui.Pump(() => Ui.Get<Button>(player, "btPlay").Text == "Воспроизвести");
                    Assert.Equal(0, Ui.Get<int>(waveform, "_cursorPosition"));
                    var played = Speaker(speaker);
                    // Between 2.4 and 2.5 s of the 2.5 s file must reach the speaker.
                    Assert.InRange(played.Length, 44100 * 2.4, 44100 * 2.5);
                    Assert.InRange(Ui.Frequency(played, 44100), 435, 445);

                    // Stop in the middle goes back to the start.
                    Ui.Click(player, "btPlay");
                    Ui.Wait(500);
                    Ui.Click(player, "btPlay");
                    Assert.Equal("Воспроизвести", Ui.Get<Button>(player, "btPlay").Text);
                    Assert.Equal(TimeSpan.Zero, Ui.Get<AudioPlayer>(player, "_player").CurrentPosition);
                });
            });
        }

        [Fact]
        public void WaveformSpreadsItsPeaksOverThePanel()
        {
            Ui.Run(() =>
            {
                Ui.Prepare();
                var ogg = Path.Combine(Ui.Recordings, "peaks.ogg");
                using (var panel = new RealUpdatePanel { Width = 400 })
                {
                    // 2.5 peaks a pixel, 2 pixels a peak and 2.5 pixels a peak; each rises from left to right.
                    foreach (var count in new[] { 1000, 200, 160 })
                    {
                        // Peak i is i*250/count, so for any count pixel x should show about
                        // x*250/400. For example, x = 200 expects 125 ± 2.
                        File.WriteAllBytes(Path.ChangeExtension(ogg, ".wd"), Enumerable.Range(0, count).Select(i => (byte)(i * 250 / count)).ToArray());
                        Ui.Call(panel, "LoadWaveform", ogg);
                        var peaks = Ui.Get<byte[]>(panel, "_buffer");
                        for (var x = 0; x < 400; x++)
                            Assert.InRange(peaks[x], x * 250 / 400 - 2, x * 250 / 400 + 2);
                    }
                }
            });
        }

        [Fact]
        public void AudioPlayerStopsAtEndPosition()
        {
            Ui.Run(() =>
            {
                Ui.Prepare();
                var ogg = Path.Combine(Ui.Recordings, "part.ogg");
                Ui.MakeOgg(ogg, 2);
                var speaker = UseSpeaker();
                using (var player = new AudioPlayer())
                {
                    player.LoadFile(ogg);
                    // EndPosition starts at the file's full length.
                    Assert.Equal(TimeSpan.FromSeconds(2), player.EndPosition);
                    var stopped = false;
                    player.PlaybackStopped += () => stopped = true;
                    player.EndPosition = TimeSpan.FromSeconds(0.5);
                    player.Play();
                    Ui.Pump(() => stopped);
                    // When playback stops at EndPosition, the position goes back to StartPosition.
                    Assert.Equal(player.StartPosition, player.CurrentPosition);
                    // Roughly the 0.5 s up to EndPosition is played, with at most 0.05 s lost.
                    Assert.InRange(Speaker(speaker).Length, 44100 * 0.45, 44100 * 0.5);
                }
            });
        }
    }
}
