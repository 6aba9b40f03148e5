using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using NAudio.Wave;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MicroRecorder.Tests
{
    /// <summary>
    /// Runs the program's forms as its Main thread does, pumps their messages, answers their
    /// modal dialogs, and reaches their private members.
    /// </summary>
    static class Ui
    {
        public static readonly string Recordings = Path.Combine(Application.StartupPath, "Recordings");

        static readonly System.Collections.Concurrent.BlockingCollection<Action> Jobs = new System.Collections.Concurrent.BlockingCollection<Action>();

        /// <summary>
        /// One STA thread with a Windows Forms synchronization context runs every test's forms, as
        /// the program's Main thread does: Mono's Windows Forms keeps to the thread it began on.
        /// </summary>
        static Ui()
        {
            var thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                foreach (var job in Jobs.GetConsumingEnumerable()) job();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Run(Action body)
        {
            Exception error = null;
            var done = new ManualResetEventSlim();
            Jobs.Add(() =>
            {
                try { body(); }
                catch (Exception e) { error = e; }
                done.Set();
            });
            if (!done.Wait(120000)) throw new TimeoutException("UI thread did not finish");
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>A fresh Recordings folder, the program's working folder, and a microphone WAV.</summary>
        public static string Prepare(double seconds = 3, double hz = 440)
        {
            if (Directory.Exists(Recordings)) Directory.Delete(Recordings, true);
            Directory.CreateDirectory(Recordings);
            Environment.CurrentDirectory = Application.StartupPath;
            var mic = Path.Combine(Path.GetTempPath(), "mic-" + Guid.NewGuid() + ".wav");
            using (var writer = new WaveFileWriter(mic, new WaveFormat(44100, 16, 1)))
                for (var i = 0; i < (int)(44100 * seconds); i++)
                    writer.WriteSample((float)(0.5 * Math.Sin(2 * Math.PI * hz * i / 44100)));
            Environment.SetEnvironmentVariable("STUB_MIC_WAV", mic);
            Environment.SetEnvironmentVariable("STUB_SPEAKER_WAV", null);
            return mic;
        }

        /// <summary>An Ogg Vorbis recording of a tone, made with the library.</summary>
        public static void MakeOgg(string path, double seconds)
        {
            var format = new WaveFormat(44100, 16, 1);
            var pcm = new byte[(int)(44100 * seconds) * 2];
            for (var i = 0; i < pcm.Length / 2; i++)
                BitConverter.GetBytes((short)(10000 * Math.Sin(2 * Math.PI * 440 * i / 44100))).CopyTo(pcm, i * 2);
            OggVorbis.VorbisFileWriter.CreateVorbisFile(path, new RawSourceWaveStream(new MemoryStream(pcm), format));
        }

        /// <summary>Decodes an Ogg Vorbis file to floats.</summary>
        public static float[] Decode(string path)
        {
            using (var reader = new OggVorbis.VorbisFileReader(path))
            {
                var samples = new float[reader.SampleCount * reader.WaveFormat.Channels];
                var total = 0;
                int read;
                while ((read = reader.Read(samples, total, Math.Min(4096, samples.Length - total))) > 0) total += read;
                return samples.Take(total).ToArray();
            }
        }

        /// <summary>Counts rising zero crossings a second: the frequency of a pure tone.</summary>
        public static double Frequency(float[] samples, int rate)
        {
            var crossings = 0;
            for (var i = 1; i < samples.Length; i++)
                if (samples[i - 1] < 0 && samples[i] >= 0) crossings++;
            return crossings * (double)rate / samples.Length;
        }

        /// <summary>Works a modal form after the current message, so its own dialogs can open.</summary>
        public static Action<Form> Later(Action<Form> action)
        {
            return form => form.BeginInvoke((Action)(() => action(form)));
        }

        public static void Pump(Func<bool> until, int timeoutMs = 15000, [System.Runtime.CompilerServices.CallerFilePath] string file = "", [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
        {
            var clock = Stopwatch.StartNew();
            while (!until())
            {
                if (clock.ElapsedMilliseconds > timeoutMs) throw new TimeoutException(string.Format("condition at {0}:{1} not reached", Path.GetFileName(file), line));
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public static void Wait(int milliseconds)
        {
            var clock = Stopwatch.StartNew();
            Pump(() => clock.ElapsedMilliseconds >= milliseconds);
        }

        public static T Get<T>(object target, string name)
        {
            var field = target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (field != null) return (T)field.GetValue(target);
            return (T)target.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        public static object Call(object target, string name, params object[] args)
        {
            return target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
        }

        public static void Click(object target, string button)
        {
            Get<Button>(target, button).PerformClick();
        }
    }

    /// <summary>
    /// Answers the modal dialogs the program shows, in order, and keeps what each one said.
    /// An answer is a DialogResult, or an action that works the dialog itself.
    /// </summary>
    sealed class Dialogs : IDisposable
    {
        readonly Queue<object> _answers;
        readonly HashSet<Form> _seen = new HashSet<Form>();
        readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer { Interval = 50 };
        public readonly List<string> Shown = new List<string>();

        public Dialogs(params object[] answers)
        {
            _answers = new Queue<object>(answers);
            _timer.Tick += (s, e) => Answer();
            _timer.Start();
        }

        public bool Done => _answers.Count == 0;

        void Answer()
        {
            foreach (var form in OpenForms())
            {
                if (!form.Modal || _seen.Contains(form) || !form.Visible || _answers.Count == 0) continue;
                _seen.Add(form);
                var text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                Shown.Add(text != null ? (string)text.GetValue(form) : form.GetType().Name);
                var answer = _answers.Dequeue();
                if (answer is DialogResult) form.DialogResult = (DialogResult)answer;
                else ((Action<Form>)answer)(form);
            }
        }

        /// <summary>
        /// Every open form, message boxes too: Mono leaves those and the forms behind a modal
        /// dialog out of Application.OpenForms, so its window table is read instead.
        /// </summary>
        static List<Form> OpenForms()
        {
            var hwnd = typeof(Form).Assembly.GetType("System.Windows.Forms.Hwnd");
            var windows = (System.Collections.Hashtable)hwnd.GetField("windows", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            var handle = hwnd.GetProperty("Handle");
            lock (windows)
                return windows.Values.Cast<object>().Select(h => Control.FromHandle((IntPtr)handle.GetValue(h)))
                    .OfType<Form>().Distinct().ToList();
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
