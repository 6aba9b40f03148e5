/*
 * Holds a native ogg_sync_state that reassembles pages from raw bytes. Write copies caller bytes
 * into a buffer the library provides and commits the count. PageOut then extracts complete pages,
 * optionally keeping only those of one serial number.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace OggVorbis.Interop
{
    public class OggSync : SafeHandleZeroOrMinusOneIsInvalid
    {
        private readonly IOgg _ogg;

        public OggSync(IOgg ogg)
            : base(true)
        {
            _ogg = ogg;
            var ptr = Marshal.AllocHGlobal(VorbisInterop.OggSyncStateSize);
            try
            {
                var err = _ogg.ogg_sync_init(ptr);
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
            _ogg.ogg_sync_clear(handle);
            Marshal.FreeHGlobal(handle);
            return true;
        }

        public unsafe void Write(byte[] buffer, int size)
        {
            if (IsInvalid)
                throw new ObjectDisposedException("Sync");
            if (size < 0 || buffer.Length < size)
                throw new ArgumentOutOfRangeException("size");
            // The library returns a writable region of at least size bytes. The bytes are copied
            // one by one and then committed with ogg_sync_wrote.
            var ptr = _ogg.ogg_sync_buffer(this, size);
            if (ptr == null)
                throw new VorbisException(VorbisInterop.OvEfault);

            for (var i = 0; i < size; i++)
                ptr[i] = buffer[i];
            var error = _ogg.ogg_sync_wrote(this, size);
            if (error != 0)
                throw new VorbisException(error);
        }

        public void Reset()
        {
            if (IsInvalid)
                throw new ObjectDisposedException("Sync");
            _ogg.ogg_sync_reset(this);
        }

        public bool PageOut(OggPage page, int serialNo)
        {
            if (IsInvalid)
                throw new ObjectDisposedException("Sync");
            if (page == null)
                throw new ArgumentNullException("page");
            if (page.IsInvalid)
                throw new ObjectDisposedException("page");
            int retval;
            // A negative result means bytes were skipped while resynchronising, so the loop tries
            // again. A result of 0 means no full page is buffered yet, and the method returns
            // false.
            do
            {
                retval = _ogg.ogg_sync_pageout(this, page);
                if (retval == 1)
                    return page.SerialNo == serialNo || serialNo == 0;
            } while (retval != 0);
            return false;
        }
    }
}
