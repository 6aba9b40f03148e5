// STAND-IN, not a sound driver: there is no sound card or winmm.dll on these machines.
// Helpers shared by the stand-in WaveIn (microphone) and WaveOut (speaker): the environment
// variables that feed them, the thread their events come on, and real-time pacing.
using System;
using System.Diagnostics;
using System.Threading;

namespace NAudio.Wave
{
    internal static class StubDevice
    {
        /// <summary>The WAV file the stand-in microphone plays; null means silence.</summary>
        public static string MicFile => Environment.GetEnvironmentVariable("STUB_MIC_WAV");

        /// <summary>The WAV file the stand-in speaker appends to; null means it keeps nothing.</summary>
        public static string SpeakerFile => Environment.GetEnvironmentVariable("STUB_SPEAKER_WAV");

        /// <summary>
        /// Runs an event on the thread that made the device (threadId), through its
        /// SynchronizationContext, at once when already on that thread, or on the calling thread
        /// where that thread had no context.
        /// </summary>
        public static void Raise(SynchronizationContext context, int threadId, Action action)
        {
            if (context == null || Thread.CurrentThread.ManagedThreadId == threadId) action();
            else context.Post(_ => action(), null);
        }

        /// <summary>The bytes of whole frames in 100 ms of the format: one device buffer.</summary>
        public static int BufferBytes(WaveFormat format)
        {
            return format.AverageBytesPerSecond / 10 / format.BlockAlign * format.BlockAlign;
        }

        /// <summary>Waits until the given number of milliseconds has passed since the clock started.</summary>
        public static void WaitUntil(Stopwatch clock, long milliseconds)
        {
            var wait = milliseconds - clock.ElapsedMilliseconds;
            if (wait > 0) Thread.Sleep((int)wait);
        }
    }
}
