/*
 * Holds a native vorbis_info describing a stream's channels, rate and bitrates. The encoder
 * configures it with EncodeInitVbr or EncodeInit, and the decoder fills it by passing each header
 * packet to HeaderIn. Every property marshals a fresh copy of the whole native struct through
 * QueryInfo, so reads reflect the current native contents but each costs a full copy.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace OggVorbis.Interop
{
    public class VorbisInfo : SafeHandleZeroOrMinusOneIsInvalid
    {
        private readonly IVorbis _vorbis;

        public int Version { get { return QueryInfo().version; } }
        public int Channels { get { return QueryInfo().channels; } }

        public int Rate { get { return (int)QueryInfo().rate; } }

        public int BitrateUpper { get { return (int)QueryInfo().bitrate_upper; } }
        public int BitrateNominal { get { return (int)QueryInfo().bitrate_nominal; } }
        public int BitrateLower { get { return (int)QueryInfo().bitrate_lower; } }
        public int BitrateWindow { get { return (int)QueryInfo().bitrate_window; } }

        public VorbisInfo(IVorbis vorbis)
            : base(true)
        {
            _vorbis = vorbis;
            var ptr = Marshal.AllocHGlobal(VorbisInterop.VorbisInfoSize);
            try
            {
                _vorbis.vorbis_info_init(ptr);
            }
            catch
            {
                Marshal.FreeHGlobal(ptr);
                throw;
            }
            SetHandle(ptr);
        }

        /// <summary>
        /// Holding a reference on the handle during the copy prevents it from being released
        /// concurrently; a closed handle throws.
        /// </summary>
        private VorbisInterop.vorbis_info QueryInfo()
        {
            var refAdded = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                DangerousAddRef(ref refAdded);
                if (IsInvalid)
                    throw new ObjectDisposedException("Vorbis");
                return (VorbisInterop.vorbis_info)Marshal.PtrToStructure(DangerousGetHandle(), typeof(VorbisInterop.vorbis_info));
            }
            finally
            {
                if (refAdded)
                    DangerousRelease();
            }
        }

        protected override bool ReleaseHandle()
        {
            _vorbis.vorbis_info_clear(handle);
            Marshal.FreeHGlobal(handle);
            return true;
        }

        /// <summary>
        /// Either this or EncodeInit has to succeed before a VorbisDsp is created for encoding,
        /// because analysis initialisation reads the configured setup.
        /// </summary>
        public void EncodeInitVbr(int channels, int rate, float baseQuality)
        {
            if (IsInvalid)
                throw new ObjectDisposedException("Vorbis");
            var err = _vorbis.vorbis_encode_init_vbr(this, channels, rate, baseQuality);
            if (err != 0)
                throw new VorbisException(err);
        }

        /// <summary>
        /// Bitrates are in bits per second. Failure messages include all five arguments, showing
        /// which combination was rejected.
        /// </summary>
        public void EncodeInit(int channels, int rate, int maxBitrate, int nominalBitrate, int minBitrate)
        {
            if (IsInvalid)
                throw new ObjectDisposedException("Vorbis");
            var err = _vorbis.vorbis_encode_init(this, channels, rate, maxBitrate, nominalBitrate, minBitrate);
            if (err != 0)
                throw new VorbisException(err, string.Format("EncodeInit({0}, {1}, {2}, {3}, {4})", channels, rate, maxBitrate, nominalBitrate, minBitrate));
        }

        /// <summary>
        /// Decoding needs the three header packets passed here in stream order. The comment header
        /// fills comment, and after all three packets the info is ready for a synthesis VorbisDsp.
        /// </summary>
        public void HeaderIn(VorbisComment comment, OggPacket packet)
        {
            if (comment == null)
                throw new ArgumentNullException("comment");
            if (comment.IsInvalid)
                throw new ObjectDisposedException("comment");
            if (packet == null)
                throw new ArgumentNullException("packet");
            if (packet.IsInvalid)
                throw new ObjectDisposedException("packet");
            if (IsInvalid)
                throw new ObjectDisposedException("Vorbis");
            var err = _vorbis.vorbis_synthesis_headerin(this, comment, packet);
            if (err != 0)
                throw new VorbisException(err);
        }
    }
}
