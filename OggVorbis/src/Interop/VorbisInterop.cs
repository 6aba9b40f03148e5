/*
 * Gathers the libogg and libvorbis return codes, the byte sizes used to allocate native state
 * structs, and managed mirrors of the structs that the wrappers read directly. Its static
 * constructor builds the IOgg and IVorbis bindings through LibraryBuilder from an
 * architecture-specific subfolder next to the calling assembly. The bindings are exposed as
 * DefaultOgg and DefaultVorbis.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace OggVorbis.Interop
{
    public static class VorbisInterop
    {
        /// <summary>
        /// Return codes as the wrappers use them: 0 is success and negatives are errors. For
        /// example, VorbisBlock.Synthesis treats OvEnotaudio as a non-fatal false.
        /// </summary>
        public const int OvSuccess = 0;
        public const int OvFalse = -1;
        public const int OvEof = -2;
        public const int OvHole = -3;
        public const int OvEread = -128;
        public const int OvEfault = -129;
        public const int OvEimpl = -130;
        public const int OvEinval = -131;
        public const int OvEnotvorbis = -132;
        public const int OvEbadheader = -133;
        public const int OvEversion = -134;
        public const int OvEnotaudio = -135;
        public const int OvEbadpacket = -136;
        public const int OvEbadlink = -137;
        public const int OvEnoseek = -138;

        /// <summary>
        /// Byte sizes of the native state structures, used to allocate unmanaged memory for them;
        /// each must be at least the native struct size for the loaded build (LP64: C long is 64 bits).
        /// </summary>
        public const int OggStreamStateSize = 408;
        public const int OggSyncStateSize = 32;
        public const int OggPageSize = 32;
        public const int OggPacketSize = 48;
        public const int VorbisInfoSize = 56;
        public const int VorbisCommentSize = 32;
        public const int VorbisDspStateSize = 144;
        public const int VorbisBlockSize = 192;

        internal static IOgg DefaultOgg { get; private set; }
        internal static IVorbis DefaultVorbis { get; private set; }

        static VorbisInterop()
        {
            // Load the library
            var dllFolder = Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetCallingAssembly().CodeBase).LocalPath);
            // If the folder cannot be determined, both defaults stay null.
            if (dllFolder == null)
                return;
            // The DLLs are chosen by process bitness; a 64-bit process, for example, loads
            // x64\libogg.dll from the assembly folder.
            var arch = Environment.Is64BitProcess ? "x64" : "x86";
            DefaultOgg =
                LibraryBuilder.LoadLibrary<IOgg>(Path.Combine(dllFolder, arch, "libogg.dll"), CallingConvention.Cdecl, CharSet.Unicode);

            DefaultVorbis =
                LibraryBuilder.LoadLibrary<IVorbis>(Path.Combine(dllFolder, arch, "libvorbis.dll"), CallingConvention.Cdecl, CharSet.Unicode);
        }

        /// <summary>
        /// Only the leading fields are declared. PtrToStructure reads just these, which is all that
        /// OggPage.Header and Body need.
        /// </summary>
        public struct ogg_page
        {
            public IntPtr header;
            public int header_len;
            public IntPtr body;
            public int body_len;
        }

        public struct vorbis_info
        {
            public int version;
            public int channels;
            public long rate;
            public long bitrate_upper;
            public long bitrate_nominal;
            public long bitrate_lower;
            public long bitrate_window;
            IntPtr codec_setup;
        }

        public struct vorbis_comment
        {
            public IntPtr user_comments;
            public IntPtr comment_lengths;
            public int comments;
            /// <summary>
            /// The vendor pointer is marshalled into a managed string when the struct is copied.
            /// </summary>
            public string vendor;
        }
    }
}
