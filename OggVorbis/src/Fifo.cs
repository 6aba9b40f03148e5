/*
 * A float circular buffer with the same grow-and-wrap logic as the byte FIFO, starting with room
 * for 96000 values. Write appends at _write, copying pending samples to the start of a larger
 * array first when the new ones would not fit, and Read consumes from _read. Read never blocks;
 * WaveFormat is only stored for ISampleProvider consumers and plays no part in the buffering.
 */
using NAudio.Wave;
using System;

namespace OggVorbis
{
    public class Fifo : ISampleProvider
    {
        private float[] _buffer = new float[48000 * 2 * 1]; // 1 second @ 48khz stereo
        private int _read, _write;

        public int Available
        {
            get
            {
                if (_buffer == null) return 0;
                if (_write < _read) return _buffer.Length + _write - _read;
                return _write - _read;
            }
        }

        public WaveFormat WaveFormat
        {
            get;
            set;
        }

        public void Write(float[] buffer, int offset, int count)
        {
            var newLen = Available + count;
            if (_buffer == null || _buffer.Length <= newLen)
            {
                var available = Available;
                var newbuff = new float[newLen];
                if (_buffer != null)
                {
                    var j = 0;
                    for (var i = _read; i != _write; i++)
                    {
                        if (i == _buffer.Length) i = 0;
                        newbuff[j] = _buffer[i];
                        j++;
                    }
                }
                _buffer = newbuff;
                _read = 0;
                _write = available;
            }

            for (var i = 0; i < count; i++)
            {
                if (_write >= _buffer.Length) _write = 0;
                _buffer[_write++] = buffer[offset++];
            }
        }

        public int Read(float[] buffer, int offset, int count)
        {
            // A request beyond what is buffered is cut down; e.g. asking for 500 with 200 pending
            // copies and returns 200.
            count = Math.Min(count, Available);

            for (var i = 0; i < count; i++)
            {
                if (_read >= _buffer.Length) _read = 0;
                buffer[offset++] = _buffer[_read++];
            }
            return count;
        }
    }
}
