/*
 * A Windows Forms window that records participant answers one after another while a continuous
 * stream recording runs, and also plays back and exports the saved .ogg files. The station and
 * auditorium codes, zero-padded to 6 and 4 digits, name every new recording and the export folder.
 * SwitchProgramMode moves the window between playing, answer recording and stream-only recording
 * by swapping the begin button's click handler and enabling or disabling controls. The static
 * ProgramMode it sets is what OnClosing checks before letting the window close. The list of
 * recorded entries also gives the next answer number, so the list's contents drive the file
 * naming.
 */
using Pribenix.MicroRecorder.Controllers;
using Pribenix.MicroRecorder.Controls;
using Pribenix.MicroRecorder.Extensions;
using Pribenix.MicroRecorder.Model;
using Pribenix.MicroRecorder.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Pribenix.MicroRecorder
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Static, so it is shared by every MainForm instance; it starts at the enum's default
        /// value, and OnClosing reads it to decide whether closing must first end a session.
        /// </summary>
        public static ProgramMode ProgramMode;

        /// <summary>
        /// Holds the one player/recorder shown in pnlMainPlayerContainer, or null when none is
        /// bound; DisposePlayerControl resets it to null.
        /// </summary>
        RecorderPlayerControl _currentPlayerControl;
        AudioRecorder _streamRecorder;
        /// <summary>
        /// Set just before the stream starts and read again when it stops, so the renamed stream
        /// file carries the start time as well as the stop time.
        /// </summary>
        DateTime _streamStartTime;

        /// <summary>
        /// The raw text of the box, not zero-padded; callers int.Parse it, so it must be non-empty
        /// digits by then.
        /// </summary>
        string StationCode => tbStationCode.Text;
        string AudCode => tbAuditoriumCode.Text;

        public MainForm()
        {
            InitializeComponent();
            tbAuditoriumCode.Text = Settings.Default.AuditorumCode;
            tbStationCode.Text = Settings.Default.StationCode;
            // Either empty code leaves the fields editable and Begin disabled; with both codes
            // stored, the fields are locked and recording can start straight away.
            SetButtonsState(string.IsNullOrEmpty(StationCode) | string.IsNullOrEmpty(AudCode));
            if (Settings.Default.StreamOnlyMode)
            {
                label3.Text = "Записанные потоковые:";
            }
            // The list is filled before the window is shown, so the record count, and with it
            // GetNextRecordNumber, already includes answers from earlier sessions.
            LoadExistingRecords();
            CheckDate();
            BindExportContextMenu();
            lblRecordNumberMain.Text = string.Empty;
            btEndCurrentAndMoveToNext.Visible = btEndCurrentAndMoveToNext.Enabled = false;
            Text += string.Format(", версия {0}", Application.ProductVersion);
        }

        /// <summary>
        /// Shows a warning only when the system clock is earlier than a fixed threshold date; the
        /// program carries on either way.
        /// </summary>
        void CheckDate()
        {
            if (DateTime.Now < DateTime.Parse("2018.03.10"))
            {
                MessageBox.Show(this, "На вашем компьютере неверно установлена текущая дата.\nПеред началом работы с программой проверьте правильность установки системного времени");

            }
        }

        /// <summary>
        /// Each menu item passes a pair of (answers, streams) flags to DoExport. In stream-only
        /// mode, only the stream-only item stays enabled.
        /// </summary>
        void BindExportContextMenu()
        {
            tsmiAllOggs.Click += (s, e) => DoExport(true, true);
            tsmiOnlyAnswersOgg.Click += (s, e) => DoExport(true, false);
            tsmiOnlyStreamOgg.Click += (s, e) => DoExport(false, true);
            if (Settings.Default.StreamOnlyMode)
            {
                tsmiOnlyAnswersOgg.Enabled = false;
                tsmiAllOggs.Enabled = false;
            }
        }

        /// <summary>
        /// One button toggles between unlocking the code fields and saving them; a disabled Begin
        /// button marks the unlocked state.
        /// </summary>
        void btSaveChange_Click(object sender, EventArgs e)
        {
            if (!btBeginExam.Enabled)
            {
                // The codes are validated before saving because StationValuesChanged and
                // SaveStationValues int.Parse both fields.
                if (string.IsNullOrEmpty(StationCode) | string.IsNullOrEmpty(AudCode))
                {
                    MessageBox.Show("Пожалуйста, заполните поля кода ОУ и аудитории");
                    return;
                }
                if (StationValuesChanged())
                {
                    SaveStationValues();
                }
                SetButtonsState(false);
            }
            else
            {
                SetButtonsState(true);
            }
        }

        /// <summary>
        /// Lists the saved recordings from the Recordings subfolder of the program's folder as
        /// clickable entries that open in the player.
        /// </summary>
        void LoadExistingRecords()
        {
            var di = new DirectoryInfo(Path.Combine(Application.StartupPath, "Recordings"));
            var files = di.GetFiles("*.ogg");
            var has = false;
            foreach (var fileInfo in files)
            {
                if (fileInfo.Name.Contains("test"))
                {
                    continue;
                }
                // The flag is set before the mode filter, so the export link shows whenever any
                // non-test recording exists, even if none of them fits the current mode's list.
                has = true;
                // Stream-only mode lists only names containing "stream"; the normal mode lists
                // only answer files, whose names do not contain it.
                if (Settings.Default.StreamOnlyMode ? !fileInfo.Name.Contains("stream") : fileInfo.Name.Contains("stream"))
                {
                    continue;
                }
                // A file whose list entry cannot be built is skipped silently, and the rest of the
                // list still loads.
                try
                {
                    var lbl = new RecordedAnswerInList(fileInfo.FullName);
                    lbl.FileLinkClicked += LoadFileToPlay;
                    flpRecordedStuds.Controls.Add(lbl);
                }
                catch
                {
                }
            }
            llExportOgg.Visible = has;
        }

        /// <summary>
        /// A false result, from any refusal, cancel or error before copying starts, shows the
        /// not-completed message here; success is reported later by the export task itself.
        /// </summary>
        void DoExport(bool answers, bool streams)
        {
            var res = DoExportFiles(answers, streams);
            if (!res)
            {
                MessageBox.Show(this, string.Format("Экспорт файлов{0} завершен", res ? " " : " не"), "Экспорт",
                    MessageBoxButtons.OK, res ? MessageBoxIcon.Information : MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Selects the files, checks the destination, then copies them on a background task,
        /// reporting progress and the outcome through continuations.
        /// </summary>
        bool DoExportFiles(bool answers, bool streams)
        {
            var di = new DirectoryInfo(Path.Combine(Application.StartupPath, "Recordings"));
            var files = di.GetFiles("*.ogg").ToList();
            // The test recording is never exported; if it is absent, FirstOrDefault gives null,
            // and List.Remove(null) simply returns false.
            files.Remove(files.FirstOrDefault(x => x.Name == "testRecord.ogg"));
            if (files.Count == 0)
            {
                return false;
            }
            // Leaving out answers keeps only names with "stream"; leaving out streams, below,
            // drops them. Each step can empty the list, which ends the export with false.
            if (!answers)
            {
                files = files.Except(files.Where(x => !x.Name.Contains("stream")).ToList()).ToList();
            }
            if (files.Count == 0)
            {
                return false;
            }
            if (!streams)
            {
                files = files.Except(files.Where(x => x.Name.Contains("stream")).ToList()).ToList();
            }
            if (files.Count == 0)
            {
                return false;
            }

            // The target folder is named from the codes, so empty codes are refused as on saving.
            if (string.IsNullOrEmpty(StationCode) | string.IsNullOrEmpty(AudCode))
            {
                MessageBox.Show("Пожалуйста, заполните поля кода ОУ и аудитории");
                return false;
            }
            var folderDialog = new FolderBrowserDialog();
            folderDialog.Description = "Укажите путь к директории, куда следует сохранить записи";
            if (folderDialog.ShowDialog() != DialogResult.OK)
            {
                return false;
            }
            if (String.IsNullOrWhiteSpace(folderDialog.SelectedPath))
            {
                MessageBox.Show("Неверный путь");
                return false;
            }
            // Copying into the folder the files come from is refused; the first file's folder
            // stands for all of them, since they come from one directory.
            if (String.Compare(folderDialog.SelectedPath, files.First().DirectoryName, StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                MessageBox.Show("Невозможно сохранить файлы в их исходном расположении");
                return false;
            }
            // Station 42 and auditorium 7 give a subfolder named "000042-0007" under the chosen
            // folder.
            var destPath = Path.Combine(folderDialog.SelectedPath, string.Format("{0:000000}-{1:0000}",
                int.Parse(tbStationCode.Text),
                int.Parse(tbAuditoriumCode.Text)));
            var saveDi = new DirectoryInfo(destPath);
            if (!saveDi.Exists)
            {
                saveDi.Create();
            }
            else
            {
                if (saveDi.GetFiles().Length > 0)
                {
                    if (MessageBox.Show(this,
                        "В указанной папке уже существуют файлы экспорта.\nПри продолжении экспорта они будут перезаписаны.\nПродолжить?",
                        "?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                    {
                        return false;
                    }
                }
            }
            // The progress window is created with the file count, so each copied file advances it
            // by one step.
            var progress = new ExportProgress(files.Count);
            try
            {
                progress.Show(this);
                // Each file in the destination is deleted first, because File.Copy without the
                // overwrite flag throws if the target exists.
                Task.Factory.StartNew(() =>
                {
                    foreach (var file in files)
                    {
                        var newFile = Path.Combine(saveDi.FullName, file.Name);
                        if (File.Exists(newFile))
                        {
                            File.Delete(newFile);
                        }
                        File.Copy(file.FullName, newFile);
                        progress.InvokeIncrement();
                    }
                }, TaskCreationOptions.LongRunning)
                    .ContinueWith(t =>
                    {
                        // This continuation runs only when copying faulted, and shows the first
                        // inner error on the UI thread.
                        this.DoInvoke(() =>
                        MessageBox.Show(this, string.Format("Oшибка при экспорте файлов:\n{0}", t.Exception.InnerExceptions[0].Message),
                          "!", MessageBoxButtons.OK, MessageBoxIcon.Error));
                        // Rethrowing faults this continuation, so the NotOnFaulted success message
                        // chained after it is skipped. If copying succeeds, this step is cancelled
                        // instead, which NotOnFaulted allows, so the success message shows. The
                        // last continuation closes the progress window in every case.
                        throw t.Exception;
                    }, TaskContinuationOptions.OnlyOnFaulted)
                    .ContinueWith(t => this.DoInvoke(() =>
                      MessageBox.Show(this, "Экспорт файлов завершен", "Экспорт", MessageBoxButtons.OK, MessageBoxIcon.Information)),
                      TaskContinuationOptions.NotOnFaulted)
                    .ContinueWith(t => this.DoInvoke(() => progress.Close()));

            }
            catch (AggregateException)
            {
                return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, string.Format("Oшибка при экспорте файлов:\n{0}", ex.Message),
                    "!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            // Returns true as soon as copying is scheduled, not when it finishes.
            return true;
        }

        void LoadFileToPlay(string fileName)
        {
            BindPlayerControl(fileName);
        }

        /// <summary>
        /// True means editing: the code fields are open, the button offers saving, and Begin is
        /// disabled until the codes are locked.
        /// </summary>
        void SetButtonsState(bool state)
        {
            btSaveChange.Text = state ? "Сохранить" : "Изменить";
            tbStationCode.Enabled = tbAuditoriumCode.Enabled = state;
            btBeginExam.Enabled = !state;
        }

        /// <summary>
        /// Shared by both code boxes: only digits and control keys get through, and the box name
        /// then caps the length.
        /// </summary>
        void NumbersKeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar)
                && (!char.IsDigit(e.KeyChar)))
            {
                e.Handled = true;
            }
            var tb = sender as TextBox;
            if (tb == null)
            {
                return;
            }
            if (!e.Handled)
            {
                switch (tb.Name)
                {
                    case "tbAuditoriumCode":
                        // Typing is blocked once the text already has more than 3 characters, so
                        // at most 4 digits fit; the station box below allows 6. Backspace (char 8)
                        // still passes, so a full box can be shortened.
                        e.Handled = (tb.Text.Length > 3) && (e.KeyChar != 8);
                        break;
                    case "tbStationCode":
                        e.Handled = (tb.Text.Length > 5) && (e.KeyChar != 8);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Compares the padded form of each field with the stored value; e.g., station "42" becomes
        /// "000042", so it matches a stored "000042" and nothing is saved again.
        /// </summary>
        bool StationValuesChanged()
        {
            var current = string.Format("{0:0000}", int.Parse(tbAuditoriumCode.Text));
            if ((string.Format("{0:000000}", int.Parse(tbStationCode.Text))
                != Settings.Default.StationCode) | (current != Settings.Default.AuditorumCode))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stores the codes zero-padded, in the same form StationValuesChanged compares against.
        /// </summary>
        void SaveStationValues()
        {
            var aud = string.Format("{0:0000}", int.Parse(tbAuditoriumCode.Text));
            var st = string.Format("{0:000000}", int.Parse(tbStationCode.Text));
            Settings.Default.StationCode = st;
            Settings.Default.AuditorumCode = aud;
            Settings.Default.Save();
        }

        /// <summary>
        /// Starting a session first closes any open player, after the user confirms, so the
        /// recorder can take over the player panel. A cancelled device dialog leaves the mode
        /// unchanged.
        /// </summary>
        void btBeginExam_Click(object sender, EventArgs e)
        {
            if (_currentPlayerControl != null)
            {
                if (MessageBox.Show(this, "Остановить прослушивание ответов и начать запись?", "?",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                {
                    return;
                }
                DisposePlayerControl();
            }
            var dialog = new DeviceSelectorDialog();
            dialog.ShowDialog(this);
            if (dialog.DialogResult == DialogResult.Cancel)
            {
                return;
            }

            if (Settings.Default.StreamOnlyMode)
            {
                SwitchProgramMode(ProgramMode.ExamRecorderStreamOnly);
            }
            else
            {
                SwitchProgramMode(ProgramMode.ExamRecorder);
            }

        }

        void btEndExam_Click(object sender, EventArgs e)
        {
            if (EndExam())
            {
                SwitchProgramMode(ProgramMode.ExpertPlayer);
            }
        }

        bool EndExam()
        {
            // The default button is No, so pressing Enter does not end a running session.
            if (MessageBox.Show(this, "Вы уверены, что хотите завершить запись ответов участников и остановить потоковую запись?", "?",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
            {
                return false;
            }
            // The answer player is disposed before the stream is stopped. _streamRecorder is null
            // when the first stream of this window could not start.
            DisposePlayerControl();
            lblRecordNumberMain.Text = string.Empty;
            _streamRecorder?.StopRecording();
            return true;
        }

        /// <summary>
        /// ProgramMode is set before the switch, so OnClosing sees the new mode even while the rest
        /// of this method runs.
        /// </summary>
        void SwitchProgramMode(ProgramMode mode)
        {
            ProgramMode = mode;
            switch (mode)
            {
                case ProgramMode.ExpertPlayer:
                    DetachMonitors();
                    btEndCurrentAndMoveToNext.Visible = false;
                    btBeginExam.Text = "Начать запись";
                    // The old handler is removed before the new one is added, so Begin runs
                    // exactly one of start or end on each click.
                    btBeginExam.Click -= btEndExam_Click;
                    btBeginExam.Click += btBeginExam_Click;
                    flpRecordedStuds.Enabled = true;
                    llExportOgg.Enabled = true;
                    btSaveChange.Enabled = true;
                    break;
                case ProgramMode.ExamRecorder:
                    btBeginExam.Text = "Остановить запись";
                    btBeginExam.Click -= btBeginExam_Click;
                    btBeginExam.Click += btEndExam_Click;
                    flpRecordedStuds.Enabled = false;
                    llExportOgg.Enabled = false;
                    btEndCurrentAndMoveToNext.Visible = true;
                    btSaveChange.Enabled = false;
                    // The answer recorder is bound before the stream starts; if the stream fails,
                    // StartStreamRecord exits the application.
                    InitNewRecorder();
                    StartStreamRecord();
                    break;
                case ProgramMode.ExamRecorderStreamOnly:
                    btBeginExam.Text = "Остановить запись";
                    btBeginExam.Click -= btBeginExam_Click;
                    btBeginExam.Click += btEndExam_Click;
                    flpRecordedStuds.Enabled = false;
                    llExportOgg.Enabled = false;
                    btEndCurrentAndMoveToNext.Visible = false;
                    btSaveChange.Enabled = false;
                    StartStreamRecord();
                    // The monitor must come after StartStreamRecord, because it subscribes to the
                    // _streamRecorder that method creates.
                    AttachStreamMonitor();
                    break;
            }
        }

        /// <summary>
        /// Disposes the stream waveform panel, if the player panel's first child is one; answer
        /// players are released through DisposePlayerControl instead.
        /// </summary>
        void DetachMonitors()
        {
            if (pnlMainPlayerContainer.Controls.Count == 0)
            {
                return;
            }
            var pnl = pnlMainPlayerContainer.Controls[0] as RealUpdatePanel;
            if (pnl == null)
            {
                return;
            }
            pnl.Dispose();
        }

        void AttachStreamMonitor()
        {
            // There is no stream to watch when the first stream of this window could not start.
            if (_streamRecorder == null)
            {
                return;
            }
            lblRecordNumberMain.Text = string.Empty;
            var pnl = new RealUpdatePanel()
            {
                Dock = DockStyle.Fill,
            };
            pnl.ChangeWaveColor(Color.DeepSkyBlue);
            _streamRecorder.OnUpdateBar += bar =>
            {
                // The sample level is scaled to a byte by truncation; e.g., a MaxSample of 0.5
                // gives 127.5, drawn as 127.
                pnl.DrawUpdateWaveform((byte)(bar.MaxSample * 255));
            };
            pnlMainPlayerContainer.Controls.Add(pnl);
        }

        void StartStreamRecord()
        {
            try
            {
                // Station 42 and auditorium 7 give a name like "yyyy.MM.dd-000042-0007-stream.ogg"
                // with today's date, so one stream file per day and room is expected.
                var streamRecordName = Path.Combine("Recordings", string.Format("{0:yyyy.MM.dd}-{1:000000}-{2:0000}-stream.ogg", DateTime.Now,
                    int.Parse(StationCode),
                    int.Parse(AudCode)));
                // This is a path relative to the program's folder, so each use resolves it against
                // Application.StartupPath, as the rename in RecordStopped does, whatever the
                // current directory.
                if (File.Exists(Path.Combine(Application.StartupPath, streamRecordName)))
                {
                    if (MessageBox.Show(this,
                        "Файл потоковой записи уже существует.\nСкорее всего, данная ошибка вызвана нештатным завершением работы станции.\nУбедитесь, что перед продолжением Вы сделали резервную копию файла\n"
                            + string.Format("{0}\n", streamRecordName) +
                            "Перезаписать старый потоковый файл?",
                        "Внимание", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                    {
                        // Declining the overwrite throws into the catch below, which reports the
                        // message and exits the application.
                        throw new Exception("Для старта потоковой записи нужно удалить старый файл\nПродолжение записи ответов без потоковой записи невозможно.\n"
                                 + string.Format("Если нужно сохранить старый файл {0},\n", streamRecordName) +
                                 "скопируйте его из подпапки Recordings папки приложения\nПрограмма будет завершена.");
                    }
                    File.Delete(Path.Combine(Application.StartupPath, streamRecordName));
                }
                _streamRecorder = new AudioRecorder(Path.Combine(Application.StartupPath, streamRecordName), AudioRecorder.DeviceNumber);
                // On stop, the file is renamed with its start and stop times. A stream from
                // 09:30:00 to 10:15:00 becomes "…-stream-093000-101500.ogg", the layout
                // BindPlayerControl reads back.
                _streamRecorder.RecordStopped += () =>
                {
                    streamRecordState.SwitchStreamState(StreamState.Stopped);
                    var oldFi = new FileInfo(Path.Combine(Application.StartupPath, streamRecordName));
                    var newOggName = streamRecordName.Replace("-stream",
                        string.Format("-stream-{0:HHmmss}-{1:HHmmss}", _streamStartTime, DateTime.Now));
                    var newOggPath = Path.Combine(Application.StartupPath, newOggName);
                    File.Move(oldFi.FullName, newOggPath);
                    // The recorder's .wd companion file is renamed the same way, so it stays
                    // paired with its .ogg.
                    var newWdName = newOggName.Replace(".ogg", ".wd");
                    File.Move(Path.ChangeExtension(oldFi.FullName, ".wd"),
                        Path.Combine(Application.StartupPath, newWdName));
                    if (Settings.Default.StreamOnlyMode)
                    {
                        var lbl = new RecordedAnswerInList(newOggPath);
                        flpRecordedStuds.Controls.Add(lbl);
                        lbl.FileLinkClicked += LoadFileToPlay;
                    }
                };
                _streamRecorder.RecordStarted += () => { streamRecordState.SwitchStreamState(StreamState.Recording); };
                _streamRecorder.DriverDisappeared += () =>
                {
                    _streamRecorder.StopRecording();
                    new DriverMessage().ShowDialog(this);
                };
                // The start time is taken right before recording starts, so the renamed file's
                // first time matches the start of the stream.
                _streamStartTime = DateTime.Now;
                _streamRecorder.StartRecord();
                llExportOgg.Visible = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                streamRecordState.SwitchStreamState(StreamState.Failed);
                // Any failure to start the stream ends the program, after marking the stream as
                // failed in the status control.
                Application.Exit();
            }
        }

        /// <summary>
        /// The number follows the list size; e.g., six listed answers make the next one number 7.
        /// </summary>
        int GetNextRecordNumber()
        {
            return flpRecordedStuds.Controls.Count + 1;
        }

        void btEndCurrentAndMoveToNext_Click(object sender, EventArgs e)
        {
            TryMoveToNextRecord();
        }

        void DisposePlayerControl()
        {
            if (_currentPlayerControl == null)
            {
                return;
            }
            // Resources are closed before Dispose, and the field is cleared so that later null
            // checks see no player.
            _currentPlayerControl.CloseAndFreeRecources();
            _currentPlayerControl.Dispose();
            _currentPlayerControl = null;
        }

        void BindPlayerControl(string fileName)
        {
            var fi = new FileInfo(fileName);
            // Names follow "yyyy.MM.dd-SSSSSS-AAAA-NNNNNN": date 0–9, station 11–16, auditorium
            // 18–21, then the six-digit number at 23–28. With or without ".ogg", Substring(23, 6)
            // gives the number.
            string recordNumber = fi.Name.Substring(23, 6);
            if (Settings.Default.StreamOnlyMode)
            {
                // In stream names, "stream" fills 23–28 and the start and stop times fill 30–35
                // and 37–42; e.g., "093000" is shown as "09:30:00".
                var stFrom = fi.Name.Substring(30, 6);
                stFrom = string.Format("{0}:{1}:{2}", stFrom.Substring(0, 2), stFrom.Substring(2, 2), stFrom.Substring(4, 2));
                var stTo = fi.Name.Substring(37, 6);
                stTo = string.Format("{0}:{1}:{2}", stTo.Substring(0, 2), stTo.Substring(2, 2), stTo.Substring(4, 2));
                lblRecordNumberMain.Text = string.Format("Потоковая запись {0}-{1}", stFrom, stTo);
            }
            else
            {
                lblRecordNumberMain.Text = string.Format("Запись ответа участника №{0}", recordNumber);
            }
            if (_currentPlayerControl != null)
            {
                DisposePlayerControl();
            }
            _currentPlayerControl = new RecorderPlayerControl(fileName);
            _currentPlayerControl.SetRecordingDevice(AudioRecorder.DeviceNumber);
            _currentPlayerControl.Dock = DockStyle.Fill;
            pnlMainPlayerContainer.Controls.Add(_currentPlayerControl);
            // Begin stays disabled while an answer records, so the session cannot be ended
            // mid-answer; completion or disposal enables it again.
            _currentPlayerControl.RecordStarted += () => btBeginExam.Enabled = false;
            _currentPlayerControl.RecordComplete += () =>
            {
                btBeginExam.Enabled = true;
                btEndCurrentAndMoveToNext.Enabled = true;
                // fileName here is the bare name without folder or extension from InitNewRecorder,
                // so the list entry's path is built from the Recordings folder and ".ogg".
                var lbl = new RecordedAnswerInList(Path.Combine(Application.StartupPath, "Recordings", fileName + ".ogg"));
                lbl.FileLinkClicked += LoadFileToPlay;
                flpRecordedStuds.Controls.Add(lbl);
            };
            _currentPlayerControl.Disposed += (sender, args) =>
            {
                btBeginExam.Enabled = true;
            };
            // Moving to the next participant stays blocked until the new recording completes.
            btEndCurrentAndMoveToNext.Enabled = false;
        }

        /// <summary>
        /// Builds the bare name from today's date, the padded codes and the next number; e.g.,
        /// station 42, auditorium 7 and number 7 give "yyyy.MM.dd-000042-0007-000007".
        /// </summary>
        void InitNewRecorder()
        {
            int recNum = GetNextRecordNumber();
            var fileName =
                string.Format("{0:yyyy.MM.dd}-{1:000000}-{2:0000}-{3:000000}", DateTime.Now, int.Parse(StationCode),
                    int.Parse(AudCode), recNum);
            BindPlayerControl(fileName);
        }

        /// <summary>
        /// Does nothing without a bound player. A recording still in progress is ended only after
        /// the user confirms.
        /// </summary>
        void TryMoveToNextRecord()
        {
            if (_currentPlayerControl == null)
            {
                return;
            }
            if (_currentPlayerControl.PlayerMode == PlayerMode.Recorder)
            {
                if (MessageBox.Show(this,
                    "Текущая запись ответа ещё не завершена!\nПри переходе к следующей записи данная будет принудительно завершена и сохранена\nВы уверены, что хотите перейти к записи следующего ответа?",
                    "Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                {
                    return;
                }
                // Disposing finishes and saves the recording; the call below starts the next one.
                _currentPlayerControl.Dispose();
            }
            // BindPlayerControl, reached through this call, releases the previous player before
            // binding the next one.
            InitNewRecorder();
        }

        void llExportOgg_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The export menu opens at the mouse position, so a left click on the link shows the
            // same menu as a right click.
            cmsExport.Show(MousePosition.X, MousePosition.Y);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Closing during a session asks for confirmation through EndExam. If the user
            // confirms, base.OnClosing is skipped, but the close still goes ahead. If the user
            // declines, the close is cancelled and the session goes on.
            if (ProgramMode != ProgramMode.ExpertPlayer)
            {
                e.Cancel = !EndExam();
                return;
            }
            base.OnClosing(e);
        }
    }
}
