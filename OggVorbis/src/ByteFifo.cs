/*
 * Keeps bytes in a circular array that grows on demand: Write appends at _write and Read consumes
 * from _read, both wrapping to index 0 at the end of the array. When a write would not fit, the
 * pending bytes are first copied in order to the start of a new array sized to hold exactly them
 * plus the new ones.
 */
using System;

namespace OggVorbis
{
    public class ByteFifo
    {
        private byte[] _buffer;
        private int _read, _write;

        public int Available
        {
            get
            {
                if (_buffer == null) return 0;
                // Once _write has wrapped behind _read, the pending bytes run from _read to the
                // end and then from 0 to _write; e.g. length 10, _read 8, _write 3 gives 10 + 3 -
                // 8 = 5.
                if (_write < _read) return _buffer.Length + _write - _read;
                return _write - _read;
            }
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            var newLen = Available + count;
            if (_buffer == null || _buffer.Length <= newLen)
            {
                var available = Available;
                var newbuff = new byte[newLen];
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

        public int Read(byte[] buffer, int offset, int count)
        {
            // Reading never blocks: a request larger than what is pending is cut down, so the
            // return value may be smaller than count or 0.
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
