/*
 * Declares the libvorbis and libvorbisenc calls used for both encoding and decoding. In libvorbis
 * an encoder sets up info with one of the encode_init calls, then the comment, analysis state and
 * block. It writes the three header packets and then loops buffer, wrote, blockout, analysis and
 * the bitrate calls. A decoder passes the three header packets to headerin before synthesis_init,
 * then loops synthesis, blockin, pcmout and read. The init and clear calls take a raw pointer to
 * the struct they set up or tear down; the rest take the wrapper types.
 */
using System;

namespace OggVorbis.Interop
{
    /// <summary>
    /// The libvorbis and libvorbisenc functions the wrappers call; LibraryBuilder implements it
    /// over the native library. C long parameters are 64-bit here, as on LP64 systems.
    /// </summary>
    public unsafe interface IVorbis
    {
        void vorbis_info_init(IntPtr vi);
        void vorbis_info_clear(IntPtr vi);
        int vorbis_encode_init(VorbisInfo vi, long channels, long rate, long maxBitrate, long nominalBitrate, long minBitrate);
        int vorbis_encode_init_vbr(VorbisInfo vi, long channels, long rate, float baseQuality);

        void vorbis_comment_init(IntPtr vc);
        void vorbis_comment_clear(IntPtr vc);
        void vorbis_comment_add_tag(VorbisComment vc, byte[] tag, byte[] contents);

        int vorbis_analysis_init(IntPtr v, VorbisInfo vi);
        int vorbis_synthesis_init(IntPtr v, VorbisInfo vi);
        void vorbis_dsp_clear(IntPtr v);
        int vorbis_block_init(VorbisDsp v, IntPtr vb);
        int vorbis_block_clear(IntPtr vb);

        int vorbis_analysis_headerout(VorbisDsp v, VorbisComment vc, OggPacket op, OggPacket opComm, OggPacket opCode);
        /// <summary>
        /// Returns one float array per channel, to be filled with up to vals samples each and then
        /// reported through vorbis_analysis_wrote; in libvorbis, wrote with 0 marks the end of the
        /// stream.
        /// </summary>
        float** vorbis_analysis_buffer(VorbisDsp v, int vals);
        int vorbis_analysis_wrote(VorbisDsp v, int vals);
        int vorbis_analysis_blockout(VorbisDsp v, VorbisBlock vb);
        int vorbis_analysis(VorbisBlock vb, long op);
        int vorbis_bitrate_addblock(VorbisBlock vb);
        int vorbis_bitrate_flushpacket(VorbisDsp v, OggPacket op);

        int vorbis_synthesis_idheader(OggPacket op);
        int vorbis_synthesis_headerin(VorbisInfo vi, VorbisComment vc, OggPacket op);
        int vorbis_synthesis(VorbisBlock vb, OggPacket op);
        int vorbis_synthesis_blockin(VorbisDsp v, VorbisBlock vb);
        int vorbis_synthesis_restart(VorbisDsp v);
        /// <summary>
        /// pcm receives the per-channel float arrays; the return is the number of samples ready per
        /// channel, which vorbis_synthesis_read then consumes.
        /// </summary>
        int vorbis_synthesis_pcmout(VorbisDsp v, float*** pcm);
        int vorbis_synthesis_read(VorbisDsp v, int samples);
    }
}
