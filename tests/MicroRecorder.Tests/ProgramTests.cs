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
    [Collection("forms")]
    public class ProgramTests
    {
        [Fact]
        public void P1_StartShowsSavedCodesAndEarlierRecordings()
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
                    Assert.Equal(new[] { "2019.02.13 поток 09:30:00-10:15:00" }, list);
                    Assert.True(Ui.Get<Button>(form, "btBeginExam").Enabled);
                }
            });
        }
    

        /// <summary>
        /// Opens the main window with codes saved. A failing test leaves the window in player
        /// mode, so that closing it asks nothing.
        /// </summary>
        static void WithForm(bool streamOnly, Action<MainForm> body)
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
                MainForm.ProgramMode = ProgramMode.ExpertPlayer;
                form.Dispose();
            }
        }

        /// <summary>Begin recording: the device dialog skips its test, as an earlier one exists.</summary>
        static void BeginRecording(MainForm form)
        {
            Ui.MakeOgg(Path.Combine(Ui.Recordings, "testRecord.ogg"), 1);
            using (var dialogs = new Dialogs(new Form[] { form }, Ui.Later(d => Ui.Click(d, "btSaveAndBegin")), DialogResult.Yes))
            {
                Ui.Click(form, "btBeginExam");
                Assert.True(dialogs.Done);
                Assert.Equal("Пропустить проверку аудиооборудования?", dialogs.Shown[1]);
            }
        }

        static void EndRecording(MainForm form)
        {
            using (var dialogs = new Dialogs(new Form[] { form }, DialogResult.Yes))
            {
                Ui.Click(form, "btBeginExam");
                Assert.StartsWith("Вы уверены, что хотите завершить", dialogs.Shown.Single());
            }
        }

        [Fact]
        public void P4_P6_StreamRecordingIsWrittenShownAndRenamedOnEnd()
        {
            Ui.Run(() =>
            {
                Ui.Prepare(hz: 600);
                WithForm(true, form =>
                {
                    var started = DateTime.Now;
                    BeginRecording(form);
                    var stream = Path.Combine(Ui.Recordings, string.Format("{0:yyyy.MM.dd}-000123-0045-stream", started));
                    Assert.True(File.Exists(stream + ".ogg"));
                    Assert.Equal("Идёт потоковая запись", Ui.Get<Control>(form, "streamRecordState").Text);
                    var monitor = Ui.Get<Panel>(form, "pnlMainPlayerContainer").Controls.Cast<Control>().Single();
                    Assert.IsType<Pribenix.MicroRecorder.Controls.RealUpdatePanel>(monitor);
                    Ui.Wait(2000);

                    EndRecording(form);
                    var ended = DateTime.Now;
                    Assert.False(File.Exists(stream + ".ogg"));
                    Assert.Equal("Потоковая запись остановлена", Ui.Get<Control>(form, "streamRecordState").Text);
                    Assert.Equal("Начать запись", Ui.Get<Button>(form, "btBeginExam").Text);
                    Assert.Empty(Ui.Get<Panel>(form, "pnlMainPlayerContainer").Controls);
                    var renamed = Directory.GetFiles(Ui.Recordings, "*-stream-*.ogg").Single();
                    Assert.Equal(string.Format("{0}-{1:HHmmss}-{2:HHmmss}.ogg", Path.GetFileName(stream), started, ended).Length, Path.GetFileName(renamed).Length);
                    var audio = Ui.Decode(renamed);
                    // One peak for every 2205 samples: about 20 a second.
                    Assert.InRange(new FileInfo(renamed.Replace(".ogg", ".wd")).Length, audio.Length / 2205 - 1, audio.Length / 2205);
                    Assert.InRange(audio.Length / 44100.0, 1.8, 2.6);
                    Assert.InRange(Ui.Frequency(audio, 44100), 590, 610);
                    Assert.Single(Ui.Get<FlowLayoutPanel>(form, "flpRecordedStuds").Controls);
                });
            });
        }
    }
}
