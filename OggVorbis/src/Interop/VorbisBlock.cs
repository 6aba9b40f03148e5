/*
 * Wraps a native vorbis_block that is bound to a DSP state at construction. For encoding, Analysis
 * turns the block into a packet and queues it with the bitrate manager. For decoding, Synthesis
 * decodes an audio packet into the block before it is passed to VorbisDsp.BlockIn.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace OggVorbis.Interop
{
    public class VorbisBlock : SafeHandleZeroOrMinusOneIsInvalid
    {
        private readonly IVorbis _vorbis;

        /// <summary>
        /// The DSP state must still be live, because the block is initialised against it.
        /// </summary>
        public VorbisBlock(IVorbis vorbis, VorbisDsp vd)
            : base(true)
        {
            if (vd == null)
                throw new ArgumentNullException("vd");
            if(vd.IsInvalid)
                throw new ObjectDisposedException("vd");
            _vorbis = vorbis;
            var ptr = Marshal.AllocHGlobal(VorbisInterop.VorbisBlockSize);
            try
            {
                _vorbis.vorbis_block_init(vd, ptr);
            }
            catch
            {
                Marshal.FreeHGlobal(ptr);
                throw;
            }
            SetHandle(ptr);
        }

        protected override bool ReleaseHandle()
        {
            _vorbis.vorbis_block_clear(handle);
            Marshal.FreeHGlobal(handle);
            SetHandle(IntPtr.Zero);
            return true;
        }

        public void Analysis()
        {
            if (IsInvalid)
                throw new ObjectDisposedException("Block");
            var err = _vorbis.vorbis_analysis(this, 0);
            if (err != 0)
                throw new VorbisException(err);
            // Adding the block to the bitrate manager is what makes packets available to
            // VorbisDsp.FlushPacket afterwards.
            err = _vorbis.vorbis_bitrate_addblock(this);
            if (err != 0)
                throw new VorbisException(err);
        }

        public bool Synthesis(OggPacket packet)
        {
            if(IsInvalid)
                throw new ObjectDisposedException("Block");
            if (packet == null)
                throw new ArgumentNullException("packet");
            if(packet.IsInvalid)
                throw new ObjectDisposedException("packet");
            var err = _vorbis.vorbis_synthesis(this, packet);
            switch(err)
            {
                case VorbisInterop.OvSuccess:
                    return true;
                // A non-audio packet, such as a header, returns false instead of throwing, so the
                // caller can skip it.
                case VorbisInterop.OvEnotaudio:
                    return false;
                default:
                    throw new VorbisException(err);
            }
        }
    }
}
