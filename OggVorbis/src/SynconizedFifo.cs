/*
 * Wraps a Fifo so that a producer and a consumer thread can share it: every access runs under
 * _syncRoot, and Write or StopWait wakes a thread blocked in WaitAvailable. Available is a
 * snapshot refreshed inside the lock after each Write and Read. WaveFormat is stored only here and
 * is not passed to the inner buffer.
 */
using NAudio.Wave;
using System.Threading;

namespace OggVorbis
{
    public class SynconizedFifo : ISampleProvider
    {
        #region Fields

        private readonly Fifo _fifo = new Fifo();
        private readonly object _syncRoot = new object();
        private bool _disposed;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Copied from the inner buffer under the lock, so reading it from another thread gives the
        /// count after the last Write or Read without touching the buffer.
        /// </summary>
        public int Available
        {
            get;
            private set;
        }

        public WaveFormat WaveFormat
        {
            get;
            set;
        }

        #endregion Properties

        #region Methods

        public void Write(float[] buffer, int offset, int count)
        {
            lock (_syncRoot)
            {
                _fifo.Write(buffer, offset, count);
                Available = _fifo.Available;
                Monitor.Pulse(_syncRoot);
            }
        }

        public int Read(float[] buffer, int offset, int count)
        {
            lock (_syncRoot)
            {
                var result = _fifo.Read(buffer, offset, count);
                Available = _fifo.Available;
                return result;
            }
        }

        public void StopWait()
        {
            lock (_syncRoot)
            {
                _disposed = true;
                Monitor.Pulse(_syncRoot);
            }
        }

        /// <summary>
        /// Returns at once with the buffered count, or 0 after StopWait. Otherwise it waits for one
        /// pulse from Write or StopWait, then returns the new count, or 0 if StopWait caused the
        /// wake-up.
        /// </summary>
        public int WaitAvailable()
        {
            lock (_syncRoot)
            {
                if (_disposed) return 0;
                if (Available > 0) return Available;
                Monitor.Wait(_syncRoot);
                return !_disposed ? Available : 0;
            }
        }

        #endregion Methods
    }
}
