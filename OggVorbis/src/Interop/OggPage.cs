/*
 * Wraps an unmanaged buffer laid out as a native ogg_page, which is filled by stream or sync page
 * output. The properties query libogg on every read and throw ObjectDisposedException once the
 * handle is closed. Header and Body copy the bytes behind the native page pointers into new
 * managed arrays, holding a reference on the handle for the duration of the read.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace OggVorbis.Interop
{
    public class OggPage : SafeHandleZeroOrMinusOneIsInvalid
    {
        private readonly IOgg _ogg;

        /// <summary>
        /// This is the current eos state of the page.
        /// </summary>
        public bool Eos
        {
            get
            {
                if(IsInvalid)
                    throw new ObjectDisposedException("Page");
                // libogg returns a positive value when the end-of-stream flag is set and zero when
                // it is not.
                return _ogg.ogg_page_eos(this)>0;
            }
        }

        public Int64 Granulepos
        {
            get
            {
                if (IsInvalid)
                    throw new ObjectDisposedException("Page");
                return _ogg.ogg_page_granulepos(this);
            }

        }

        /// <summary>
        /// Determines that this is the starting of the Logical Bitstream
        /// </summary>
        public bool Bos
        {
            get
            {
                if (IsInvalid)
                    throw new ObjectDisposedException("Page");
                return _ogg.ogg_page_bos(this)>0;
            }
        }

        public int PageNo
        {
            get
            {
                if (IsInvalid)
                    throw new ObjectDisposedException("Page");
                return (int)_ogg.ogg_page_pageno(this);
            }
        }

        /// <summary>
        /// This is the serial number of the stream that the page belongs
        /// to.
        /// </summary>
        public int SerialNo
        {
            get
            {
                if (IsInvalid)
                    throw new ObjectDisposedException("Page");
                return _ogg.ogg_page_serialno(this);
            }
        }

        public OggPage(IOgg ogg)
            : base(true)
        {
            _ogg = ogg;
            // AllocHGlobal leaves the memory uninitialised, so the getters mean something only
            // after a PageOut or Flush call has written a page into it.
            SetHandle(Marshal.AllocHGlobal(VorbisInterop.OggPageSize));
        }

        protected override bool ReleaseHandle()
        {
            Marshal.FreeHGlobal(handle);
            return true;
        }

        public byte[] Header()
        {
            var refAdded = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                // The added reference keeps ReleaseHandle from running while the native pointers
                // are read and copied; the finally block drops the reference only if it was taken.
                DangerousAddRef(ref refAdded);
                if (IsInvalid)
                    throw new ObjectDisposedException("Page");
                // Only the leading pointer and length fields are read. The pointers refer to
                // buffers inside the sync or stream state, so the bytes are duplicated before
                // returning.
                var og = (VorbisInterop.ogg_page)Marshal.PtrToStructure(DangerousGetHandle(), typeof(VorbisInterop.ogg_page));
                var buf = new byte[og.header_len];

                Marshal.Copy(og.header, buf, 0, buf.Length);
                return buf;
            }
            finally
            {
                if (refAdded)
                    DangerousRelease();
            }
        }

        public byte[] Body()
        {
            var refAdded = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                DangerousAddRef(ref refAdded);
                if (IsInvalid)
                    throw new ObjectDisposedException("Page");
                var og = (VorbisInterop.ogg_page)Marshal.PtrToStructure(DangerousGetHandle(), typeof(VorbisInterop.ogg_page));
                var buf = new byte[og.body_len];

                Marshal.Copy(og.body, buf, 0, buf.Length);
                return buf;
            }
            finally
            {
                if (refAdded)
                    DangerousRelease();
            }
        }
    }
}
