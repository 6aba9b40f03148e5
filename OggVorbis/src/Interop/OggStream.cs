/*
 * Manages a native ogg_stream_state for one logical bitstream, identified by a serial number.
 * Encoding pushes packets in with PacketIn and drains pages with PageOut or Flush. Decoding feeds
 * pages in with PageIn and pulls packets out with PacketOut. Each call checks that this handle and
 * the argument handle are still valid, and nonzero native error codes become a VorbisException.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace OggVorbis.Interop
{
    public class OggStream : SafeHandleZeroOrMinusOneIsInvalid
    {
        private readonly int _serial;
        private readonly IOgg _ogg;

        /// <summary>
        /// Without an explicit serial a random non-negative one is chosen. This matters for PageIn,
        /// which rejects any page whose serial differs.
        /// </summary>
        public OggStream(IOgg ogg)
            : this(ogg, new Random().Next())
        {
        }

        public OggStream(IOgg ogg, int serialNo)
            : base(true)
        {
            _ogg = ogg;
            _serial = serialNo;
            var ptr = Marshal.AllocHGlobal(VorbisInterop.OggStreamStateSize);
            // On an init failure the block is freed here, because SetHandle has not yet run and
            // ReleaseHandle would never see it.
            try
            {
                var err = _ogg.ogg_stream_init(ptr, serialNo);
                if (err != 0)
                    throw new VorbisException(err);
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
            // The state's internal buffers are cleared before the block holding the state itself
            // is freed.
            _ogg.ogg_stream_clear(handle);
            Marshal.FreeHGlobal(handle);
            return true;
        }

        public void PacketIn(OggPacket packet)
        {
            if (IsInvalid)
                throw new ObjectDisposedException("Stream");
            if (packet == null)
                throw new ArgumentNullException("packet");
            if (packet.IsInvalid)
                throw new ObjectDisposedException("packet");
            var err = _ogg.ogg_stream_packetin(this, packet);
            if (err != 0)
                throw new VorbisException(err);
        }

        public void Reset()
        {
            if (IsInvalid)
                throw new ObjectDisposedException("Stream");
            var err = _ogg.ogg_stream_reset(this);
            if (err != 0)
                throw new VorbisException(err);
        }

        public bool PacketOut(OggPacket packet)
        {
            return PacketOut(packet, false);
        }

        public bool PacketOut(OggPacket packet, bool throwOnMissing)
        {
            if (IsInvalid)
                throw new ObjectDisposedException("Stream");
            if (packet == null)
                throw new ArgumentNullException("packet");
            if (packet.IsInvalid)
                throw new ObjectDisposedException("packet");
            int err;
            do
            {
                err = _ogg.ogg_stream_packetout(this, packet);
                // 0 means more page data is needed and 1 means a packet was produced. Any other
                // code is retried when throwOnMissing is false, or raised as OvEnotvorbis when it
                // is true.
                if (err == 0)
                    return false;
                if (err == 1)
                    return true;
            }
            while (!throwOnMissing);
            throw new VorbisException(VorbisInterop.OvEnotvorbis);
        }

        public bool PageOut(OggPage page)
        {
            if (IsInvalid)
                throw new ObjectDisposedException("Stream");
            if (page == null)
                throw new ArgumentNullException("page");
            if (page.IsInvalid)
                throw new ObjectDisposedException("page");
            return _ogg.ogg_stream_pageout(this, page) != 0;
        }

        public void PageIn(OggPage page)
        {
            if (IsInvalid)
                throw new ObjectDisposedException("Stream");
            if (page == null)
                throw new ArgumentNullException("page");
            if (page.IsInvalid)
                throw new ObjectDisposedException("page");
            // The serial check runs before the native call, so a page from another logical stream
            // raises ArgumentException rather than a native error.
            if (page.SerialNo != _serial)
                throw new ArgumentException("invalid page");
            var err = _ogg.ogg_stream_pagein(this, page);
            if (err != 0)
                throw new VorbisException(err);
        }

        public bool Flush(OggPage og)
        {
            if (IsInvalid)
                throw new ObjectDisposedException("Stream");
            if (og == null)
                throw new ArgumentNullException("og");
            if (og.IsInvalid)
                throw new ObjectDisposedException("og");
            // Unlike PageOut, flush emits a page even when it is not full; true means a page was
            // written into og.
            return _ogg.ogg_stream_flush(this, og) != 0;
        }
    }
}
