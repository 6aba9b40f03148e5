/*
 * Manages a native vorbis_comment. AddTag hands a UTF-8 key and value to libvorbis. ReadAll
 * snapshots the native struct and decodes each stored comment from the counted byte buffers it
 * points to. The comments come from AddTag when encoding or from VorbisInfo.HeaderIn when
 * decoding.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace OggVorbis.Interop
{
    public class VorbisComment : SafeHandleZeroOrMinusOneIsInvalid
    {
        private readonly IVorbis _vorbis;
        public VorbisComment(IVorbis vorbis)
            : base(true)
        {
            _vorbis = vorbis;
            var ptr = Marshal.AllocHGlobal(VorbisInterop.VorbisCommentSize);
            try
            {
                _vorbis.vorbis_comment_init(ptr);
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
            _vorbis.vorbis_comment_clear(handle);
            Marshal.FreeHGlobal(handle);
            return true;
        }

        public void AddTag(string key, string value)
        {
            if (IsInvalid)
                throw new ObjectDisposedException("Comment");
            // Key and value are sent as NUL-terminated UTF-8 byte arrays.
            _vorbis.vorbis_comment_add_tag(this, Encoding.UTF8.GetBytes(key + "\0"), Encoding.UTF8.GetBytes(value + "\0"));
        }

        /// <summary>
        /// Because this is an iterator, nothing runs, including the disposed check, until
        /// enumeration starts.
        /// </summary>
        public IEnumerable<string> ReadAll()
        {
            var refAdded = false;
            VorbisInterop.vorbis_comment st;

            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                DangerousAddRef(ref refAdded);
                if (IsInvalid)
                    throw new ObjectDisposedException("Comment");
                st = (VorbisInterop.vorbis_comment)Marshal.PtrToStructure(DangerousGetHandle(), typeof(VorbisInterop.vorbis_comment));
            }
            finally
            {
                if (refAdded)
                    DangerousRelease();
            }

            // With zero comments the sequence ends without reading the pointer arrays.
            if (st.comments == 0)
                yield break;

            // The count and both arrays come from the snapshot. For example, with comments = 2,
            // two lengths and two pointers are copied, and each string is decoded from exactly
            // length[i] bytes, so no terminator is needed.
            var length = new int[st.comments];
            var userComments = new IntPtr[st.comments];
            Marshal.Copy(st.comment_lengths, length, 0, st.comments);
            Marshal.Copy(st.user_comments, userComments, 0, st.comments);
            for (var i = 0; i < st.comments; i++)
            {
                var bytes = new byte[length[i]];
                Marshal.Copy(userComments[i], bytes, 0, bytes.Length);
                yield return Encoding.UTF8.GetString(bytes);
            }
        }
    }
}
