/*
 * Exception carrying a numeric Vorbis error code in its message; the code is also kept in a
 * private property.
 */
using System;

namespace OggVorbis
{
    public class VorbisException : Exception
    {
        private int Code { get; set; }

        public VorbisException(int code) : base("Vorbis Exception " + code + " thrown")
        {
            this.Code = code;
        }

        public VorbisException(int code, string message) : base("Vorbis Exception " + code + " thrown while " + message)
        {
            this.Code = code;
        }
    }
}
