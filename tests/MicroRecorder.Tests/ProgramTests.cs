using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Pribenix.MicroRecorder;
using Pribenix.MicroRecorder.Model;
using Pribenix.MicroRecorder.Properties;
using Xunit;

namespace MicroRecorder.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void StartShowsSavedCodesAndEarlierRecordings()
        {
            Ui.Run(() =>
            {
                Ui.Prepare();
                Settings.Default.StationCode = "000123";
                Settings.Default.AuditorumCode = "0045";
                Settings.Default.StreamOnlyMode = true;
                File.WriteAllText(Path.Combine(Ui.Recordings, "2019.02.13-000123-0045-stream-093000-101500.ogg"), "x");
                File.WriteAllText(Path.Combine(Ui.Recordings, "2019.02.13-000123-0045-000001.ogg"), "x");
                File.WriteAllText(Path.Combine(Ui.Recordings, "testRecord.ogg"), "x");
                using (var form = new MainForm())
                {
                    form.Show();
                    Ui.Wait(200);
                    Assert.Equal("000123", Ui.Get<TextBox>(form, "tbStationCode").Text);
                    Assert.Equal("0045", Ui.Get<TextBox>(form, "tbAuditoriumCode").Text);
                    var list = Ui.Get<FlowLayoutPanel>(form, "flpRecordedStuds").Controls.Cast<Control>().Select(c => c.Text).ToArray();
                    // In stream-only mode only the renamed stream file is listed, not the answer
                    // file or testRecord.ogg. Its name gives the date and the times, 093000-101500
                    // shown as 09:30:00-10:15:00.
                    Assert.Equal(new[] { "2019.02.13 поток 09:30:00-10:15:00" }, list);
                    // Beginning is allowed because both codes are already saved.
                    Assert.True(Ui.Get<Button>(form, "btBeginExam").Enabled);
                }
            });
        }
    

        /// <summary>
        /// Opens the main window with codes saved. A failing test leaves the window in player
        /// mode, so that closing it asks nothing.
        /// </summary>
        internal static void WithForm(bool streamOnly, Action<MainForm> body)
        {
            Settings.Default.StationCode = "000123";
            Settings.Default.AuditorumCode = "0045";
            Settings.Default.StreamOnlyMode = streamOnly;
            var form = new MainForm();
            form.Show();
            try
            {
                body(form);
            }
            finally
            {
                // Set before Dispose, so that closing the window asks nothing even when body
                // failed in the middle of a session.
                MainForm.ProgramMode = ProgramMode.ExpertPlayer;
                form.Dispose();
            }
        }

        /// <summary>Begin recording: the device dialog skips its test, as an earlier one exists.</summary>
        internal static void BeginRecording(MainForm form)
        {
            Ui.MakeOgg(Path.Combine(Ui.Recordings, "testRecord.ogg"), 1);
            // Answers go in order: the device dialog first, through its save-and-begin button,
            // then Yes to skipping the check that testRecord.ogg allows.
            using (var dialogs = new Dialogs(Ui.Later(d => Ui.Click(d, "btSaveAndBegin")), DialogResult.Yes))
            {
                Ui.Click(form, "btBeginExam");
                Assert.True(dialogs.Done);
                // Shown[0] is the device dialog itself, so the question is the second entry.
                Assert.Equal("Пропустить проверку аудиооборудования?", dialogs.Shown[1]);
            }
        }

        internal static void EndRecording(MainForm form)
        {
            using (var dialogs = new Dialogs(DialogResult.Yes))
            {
                Ui.Click(form, "btBeginExam");
                Assert.StartsWith("Вы уверены, что хотите завершить", dialogs.Shown.Single());
            }
        }

        [Fact]
        public void StreamRecordingIsWrittenShownAndRenamedOnEnd()
        {
            Ui.Run(() =>
            {
                Ui.Prepare(hz: 600);
                WithForm(true, form =>
                {
                    var started = DateTime.Now;
                    BeginRecording(form);
                    // The stream file takes the start date and the zero-padded codes, e.g.
                    // "2019.02.13-000123-0045-stream.ogg".
                    var stream = Path.Combine(Ui.Recordings, string.Format("{0:yyyy.MM.dd}-000123-0045-stream", started));
                    Assert.True(File.Exists(stream + ".ogg"));
                    Assert.Equal("Идёт потоковая запись", Ui.Get<Control>(form, "streamRecordState").Text);
                    var monitor = Ui.Get<Panel>(form, "pnlMainPlayerContainer").Controls.Cast<Control>().Single();
                    Assert.IsType<Pribenix.MicroRecorder.Controls.RealUpdatePanel>(monitor);
                    // Gives about 2 s of audio, which the range on duration below expects.
                    Ui.Wait(2000);

                    // Closing the window asks first; refused, the session goes on.
                    using (var dialogs = new Dialogs(DialogResult.No))
                    {
                        form.Close();
                        Assert.StartsWith("Вы уверены, что хотите завершить", dialogs.Shown.Single());
                    }
                    // A refused close keeps both the window and the unfinished stream file.
                    Assert.True(form.Visible);
                    Assert.True(File.Exists(stream + ".ogg"));

                    EndRecording(form);
                    var ended = DateTime.Now;
                    // Ending renames the file, so the name without times no longer exists.
                    Assert.False(File.Exists(stream + ".ogg"));
                    Assert.Equal("Потоковая запись остановлена", Ui.Get<Control>(form, "streamRecordState").Text);
                    Assert.Equal("Начать запись", Ui.Get<Button>(form, "btBeginExam").Text);
                    Assert.Empty(Ui.Get<Panel>(form, "pnlMainPlayerContainer").Controls);
                    var renamed = Directory.GetFiles(Ui.Recordings, "*-stream-*.ogg").Single();
                    // Renamed with its start and end times: "-stream-HHmmss-HHmmss".
                    var times = System.Text.RegularExpressions.Regex.Match(Path.GetFileName(renamed), "^" + Path.GetFileName(stream) + "-(\\d{6})-(\\d{6})\\.ogg$");
                    Assert.True(times.Success);
                    // The start time may differ by a second, since whole seconds are kept and the
                    // clock may tick between reading it and starting.
                    Assert.InRange(DateTime.ParseExact(times.Groups[1].Value, "HHmmss", null).TimeOfDay, started.AddSeconds(-1).TimeOfDay, started.AddSeconds(1).TimeOfDay);
                    // The end time is taken before ended is read, so it may be up to 2 s earlier
                    // but never later.
                    Assert.InRange(DateTime.ParseExact(times.Groups[2].Value, "HHmmss", null).TimeOfDay, ended.AddSeconds(-2).TimeOfDay, ended.TimeOfDay);
                    var audio = Ui.Decode(renamed);
                    // One peak for every 2205 samples: about 20 a second.
                    Assert.InRange(new FileInfo(renamed.Replace(".ogg", ".wd")).Length, audio.Length / 2205 - 1, audio.Length / 2205);
                    Assert.InRange(audio.Length / 44100.0, 1.8, 2.6);
                    // The 600 Hz tone asked of Ui.Prepare must come through the recording
                    // unchanged.
                    Assert.InRange(Ui.Frequency(audio, 44100), 590, 610);
                    Assert.Single(Ui.Get<FlowLayoutPanel>(form, "flpRecordedStuds").Controls);
                });
            });
        }
    
        [Fact]
        public void CodesAreDigitsOnlySavedZeroPaddedAndLocked()
        {
            Ui.Run(() =>
            {
                Ui.Prepare();
                Settings.Default.StationCode = Settings.Default.AuditorumCode = "";
                var form = new MainForm();
                form.Show();
                try
                {
                    var station = Ui.Get<TextBox>(form, "tbStationCode");
                    var room = Ui.Get<TextBox>(form, "tbAuditoriumCode");
                    var begin = Ui.Get<Button>(form, "btBeginExam");
                    // With empty codes a session cannot begin.
                    Assert.False(begin.Enabled);
                    Func<TextBox, char, bool> refused = (box, key) =>
                    {
                        var press = new KeyPressEventArgs(key);
                        Ui.Call(form, "NumbersKeyPress", box, press);
                        return press.Handled;
                    };
                    // The station code takes only digits, up to 6; the room code takes up to 4.
                    Assert.True(refused(station, 'a'));
                    Assert.False(refused(station, '7'));
                    station.Text = "123456";
                    Assert.True(refused(station, '7'));
                    // Backspace is never refused, even at the length limit.
                    Assert.False(refused(station, '\b'));
                    room.Text = "123";
                    Assert.False(refused(room, '4'));
                    room.Text = "1234";
                    Assert.True(refused(room, '5'));

                    // An empty code is refused with a message, and the fields stay editable.
                    station.Text = "";
                    using (var dialogs = new Dialogs(DialogResult.OK))
                    {
                        Ui.Click(form, "btSaveChange");
                        Assert.Equal("Пожалуйста, заполните поля кода ОУ и аудитории", dialogs.Shown.Single());
                    }
                    Assert.True(station.Enabled);

                    station.Text = "123";
                    room.Text = "45";
                    Ui.Click(form, "btSaveChange");
                    // Reload reads the stored settings, so this checks that the codes were saved
                    // and not only kept in memory.
                    Settings.Default.Reload();
                    // Short codes are zero-padded on save: "123" becomes "000123" and "45" becomes
                    // "0045".
                    Assert.Equal("000123", Settings.Default.StationCode);
                    Assert.Equal("0045", Settings.Default.AuditorumCode);
                    Assert.False(station.Enabled || room.Enabled);
                    Assert.True(begin.Enabled);
                    Assert.Equal("Изменить", Ui.Get<Button>(form, "btSaveChange").Text);

                    // A second click unlocks the codes and blocks beginning until they are saved
                    // again.
                    Ui.Click(form, "btSaveChange");
                    Assert.True(station.Enabled && room.Enabled);
                    Assert.False(begin.Enabled);
                }
                finally
                {
                    form.Dispose();
                }
            });
        }

        /// <summary>Picks the folder in the folder dialog and confirms it.</summary>
        static Action<Form> ChooseFolder(string path)
        {
            return dialog =>
            {
                // The folder dialog arrives as a Form whose private field "owner" holds the
                // FolderBrowserDialog. Renaming that field breaks this reflection.
                var browser = (FolderBrowserDialog)dialog.GetType().GetField("owner", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(dialog);
                browser.SelectedPath = path;
                dialog.DialogResult = DialogResult.OK;
            };
        }

        static Dialogs Export(MainForm form, string menuItem, params object[] answers)
        {
            var dialogs = new Dialogs(answers);
            Ui.Get<ToolStripMenuItem>(form, menuItem).PerformClick();
            Ui.Pump(() => dialogs.Done);
            Ui.Wait(200);
            dialogs.Dispose();
            // Returned already disposed; callers only read Shown.
            return dialogs;
        }

        [Fact]
        public void ExportCopiesTheChosenKindIntoACodesFolder()
        {
            Ui.Run(() =>
            {
                Ui.Prepare();
                var answer = "2019.02.13-000123-0045-000001.ogg";
                var stream = "2019.02.13-000123-0045-stream-093000-101500.ogg";
                File.WriteAllText(Path.Combine(Ui.Recordings, "testRecord.ogg"), "t");
                var target = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid());
                Directory.CreateDirectory(target);
                WithForm(false, form =>
                {
                    var notDone = "Экспорт файлов не завершен";
                    // With only testRecord.ogg present there is nothing to export, so the message
                    // comes before any folder dialog.
                    Assert.Equal(notDone, Export(form, "tsmiAllOggs", DialogResult.OK).Shown.Single());

                    File.WriteAllText(Path.Combine(Ui.Recordings, answer), "a");
                    File.WriteAllText(Path.Combine(Ui.Recordings, stream), "s");
                    // Cancelling the folder dialog ends the export with the not-done message.
                    Assert.Equal(notDone, Export(form, "tsmiOnlyStreamOgg", DialogResult.Cancel, DialogResult.OK).Shown[1]);
                    // The recordings folder itself is refused as a target.
                    Assert.Equal(new[] { "DialogForm", "Невозможно сохранить файлы в их исходном расположении", notDone },
                        Export(form, "tsmiOnlyAnswersOgg", ChooseFolder(Ui.Recordings), DialogResult.OK, DialogResult.OK).Shown);

                    // Only answer files go, into a subfolder named after both codes.
                    Assert.Equal("Экспорт файлов завершен", Export(form, "tsmiOnlyAnswersOgg", ChooseFolder(target), DialogResult.OK).Shown[1]);
                    var folder = Path.Combine(target, "000123-0045");
                    Assert.Equal(new[] { answer }, Directory.GetFiles(folder).Select(Path.GetFileName));

                    // Refusing to overwrite leaves the earlier export as it was.
                    Assert.StartsWith("В указанной папке уже существуют файлы экспорта", Export(form, "tsmiOnlyStreamOgg", ChooseFolder(target), DialogResult.No, DialogResult.OK).Shown[1]);
                    Assert.Equal(new[] { answer }, Directory.GetFiles(folder).Select(Path.GetFileName));

                    // Yes lets the export go ahead, adding the stream file beside the answer.
                    Export(form, "tsmiAllOggs", ChooseFolder(target), DialogResult.Yes, DialogResult.OK);
                    Assert.Equal(new[] { answer, stream }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
                    // The content shows the file was copied from the recordings folder.
                    Assert.Equal("s", File.ReadAllText(Path.Combine(folder, stream)));
                });
            });
        }

        [Fact]
        public void LostDeviceKeepsTheAudioAndSaysSo()
        {
            Ui.Run(() =>
            {
                var mic = Ui.Prepare(10, 600);
                WithForm(true, form =>
                {
                    BeginRecording(form);
                    Ui.Wait(1500);
                    using (var dialogs = new Dialogs(DialogResult.OK))
                    {
                        // Deleting the microphone's file makes the stub device disappear during
                        // recording.
                        File.Delete(mic);
                        Ui.Pump(() => dialogs.Done);
                        Assert.Equal("DriverMessage", dialogs.Shown.Single());
                    }
                    // The stream is stopped, saved and renamed as on ending the session, and listed.
                    var stream = Directory.GetFiles(Ui.Recordings, "*-stream-*.ogg").Single();
                    Assert.True(File.Exists(Path.ChangeExtension(stream, ".wd")));
                    Assert.Equal("Потоковая запись остановлена", Ui.Get<Control>(form, "streamRecordState").Text);
                    Assert.Single(Ui.Get<FlowLayoutPanel>(form, "flpRecordedStuds").Controls);
                    var audio = Ui.Decode(stream);
                    // About 1.5 s was recorded before the device was lost.
                    Assert.InRange(audio.Length / 44100.0, 1.0, 2.0);
                    Assert.InRange(Ui.Frequency(audio, 44100), 590, 610);
                    // The session still has to be ended after the loss, and the button returns to
                    // its start text.
                    EndRecording(form);
                    Assert.Equal("Начать запись", Ui.Get<Button>(form, "btBeginExam").Text);
                });
            });
        }
    }
}
