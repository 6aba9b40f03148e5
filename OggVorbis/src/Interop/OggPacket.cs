/*
 * Owns an unmanaged block sized for a native ogg_packet and frees it with FreeHGlobal on release.
 * The memory starts uninitialised and is filled by native calls such as OggStream.PacketOut.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using OggVorbis.Interop;

namespace OggVorbis.Interop
{
    public class OggPacket : SafeHandleZeroOrMinusOneIsInvalid
    {
        private readonly IVorbis _vorbis;

        public OggPacket(IVorbis vorbis)
            : base(true)
        {
            _vorbis = vorbis;
            SetHandle(Marshal.AllocHGlobal(VorbisInterop.OggPacketSize));
        }

        /// <summary>
        /// Determines if the packet contains header
        /// </summary>
        public bool IsVorbisHeader()
        {
            if(IsInvalid)
                throw new ObjectDisposedException("Packet");
            // A native return of 1 marks a Vorbis identification header; any other value gives
            // false.
            return _vorbis.vorbis_synthesis_idheader(this) == 1;
        }

        protected override bool ReleaseHandle()
        {
            Marshal.FreeHGlobal(handle);
            return true;
        }
    }
}
