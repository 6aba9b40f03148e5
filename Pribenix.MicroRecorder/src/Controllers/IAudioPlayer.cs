/*
 * Declares a disposable audio player that loads a file, plays and stops it, and exposes current,
 * start and end positions.
 */
using System;

namespace Pribenix.MicroRecorder.Controllers
{
    public interface IAudioPlayer : IDisposable
    {
        void LoadFile(string path);

        void Play();

        void Stop();
      
        TimeSpan CurrentPosition { get; set; }

        TimeSpan StartPosition { get; set; }

        TimeSpan EndPosition { get; set; }

    }
}
