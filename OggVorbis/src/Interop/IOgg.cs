using System;

namespace OggVorbis.Interop
{
    /// <summary>
    /// The libogg functions the wrappers call; LibraryBuilder implements it over the native
    /// library. C long parameters are 64-bit here, as on LP64 systems.
    /// </summary>
    public unsafe interface IOgg
    {
        int ogg_sync_init(IntPtr oy);
        int ogg_sync_clear(IntPtr oy);
        int ogg_sync_reset(OggSync oy);
        byte* ogg_sync_buffer(OggSync oy, long size);
        int ogg_sync_wrote(OggSync oy, long bytes);
        int ogg_sync_pageout(OggSync oy, OggPage og);

        int ogg_stream_init(IntPtr os, int serialno);
        int ogg_stream_clear(IntPtr os);
        int ogg_stream_reset(OggStream os);
        int ogg_stream_packetin(OggStream os, OggPacket op);
        int ogg_stream_packetout(OggStream os, OggPacket op);
        int ogg_stream_pageout(OggStream os, OggPage og);
        int ogg_stream_pagein(OggStream os, OggPage og);
        int ogg_stream_flush(OggStream os, OggPage og);

        int ogg_page_eos(OggPage og);
        int ogg_page_bos(OggPage og);
        long ogg_page_granulepos(OggPage og);
        int ogg_page_serialno(OggPage og);
        long ogg_page_pageno(OggPage og);
    }
}
