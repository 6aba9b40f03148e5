/*
 * Owns a native vorbis_dsp_state, set up for either encoding or decoding against a VorbisInfo.
 * When encoding, samples are written into the arrays returned by Buffer and committed with Wrote.
 * Blocks are then pulled with BlockOut, analysed by VorbisBlock and drained as packets through
 * FlushPacket. When decoding, a synthesised VorbisBlock goes to BlockIn and PcmOut copies the
 * decoded audio out interleaved.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace OggVorbis.Interop
{
    public class VorbisDsp : SafeHandleZeroOrMinusOneIsInvalid
    {
        private readonly IVorbis _vorbis;

        internal VorbisDsp(IVorbis vorbis, VorbisInfo vi, bool encode)
            : base(true)
        {
            if (vi == null)
                throw new ArgumentNullException("vi");
            if(vi.IsInvalid)
                throw new ObjectDisposedException("vi");
            _vorbis = vorbis;
            var ptr = Marshal.AllocHGlobal(VorbisInterop.VorbisDspStateSize);
            try
            {
                // The encode flag chooses analysis or synthesis initialisation of the same native
                // state.
                if (encode)
                {
                    var err = _vorbis.vorbis_analysis_init(ptr, vi);
                    if (err != 0)
                        throw new VorbisException(err);
                }
                else
                {
                    var err = _vorbis.vorbis_synthesis_init(ptr, vi);
                    if (err != 0)
                        throw new VorbisException(err);
                }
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
            _vorbis.vorbis_dsp_clear(handle);
            Marshal.FreeHGlobal(handle);
            return true;
        }

        /// <summary>
        /// The three packets receive the identification, comment and codebook headers in that
        /// order; they precede the audio packets in the Ogg stream.
        /// </summary>
        public void Headerout(VorbisComment vc, OggPacket header, OggPacket headerComm, OggPacket headerCode)
        {
            if (vc == null)
                throw new ArgumentNullException("vc");
            if (vc.IsInvalid)
                throw new ObjectDisposedException("vc");
            if (header == null)
                throw new ArgumentNullException("header");
            if (header.IsInvalid)
                throw new ObjectDisposedException("header");
            if (headerComm == null)
                throw new ArgumentNullException("headerComm");
            if (headerComm.IsInvalid)
                throw new ObjectDisposedException("headerComm");
            if (headerCode == null)
                throw new ArgumentNullException("headerCode");
            if (headerCode.IsInvalid)
                throw new ObjectDisposedException("headerCode");
            if (IsInvalid)
                throw new ObjectDisposedException("Dsp");
            var err = _vorbis.vorbis_analysis_headerout(this, vc, header, headerComm, headerCode);
            if (err != 0)
                throw new VorbisException(err);
        }

        public void Wrote(int vals)
        {
            if (IsInvalid)
                throw new ObjectDisposedException("Dsp");
            // vals is the number of samples per channel actually written into the Buffer arrays.
            // libvorbis treats 0 as end of input, after which the remaining blocks can be drained.
            var err = _vorbis.vorbis_analysis_wrote(this, vals);
            if (err != 0)
                throw new VorbisException(err);
        }

        /// <summary>
        /// Returns one float array per channel, each with room for vals samples, owned by the
        /// native state.
        /// </summary>
        public unsafe float** Buffer(int vals)
        {
            if (IsInvalid)
                throw new ObjectDisposedException("Dsp");
            return _vorbis.vorbis_analysis_buffer(this, vals);
        }

        public bool BlockOut(VorbisBlock vb)
        {
            if (vb == null)
                throw new ArgumentNullException("vb");
            if (vb.IsInvalid)
                throw new ObjectDisposedException("vb");
            if(IsInvalid)
                throw new ObjectDisposedException("Dsp");
            var err = _vorbis.vorbis_analysis_blockout(this, vb);
            // Native 1 means a block is ready for analysis and 0 means more input is needed; other
            // values raise.
            switch (err)
            {
                case VorbisInterop.OvSuccess:
                    return false;
                case 1:
                    return true;
                default:
                    throw new VorbisException(err);
            }
        }

        public bool FlushPacket(OggPacket op)
        {
            if(op == null)
                throw new ArgumentNullException("op");
            if (op.IsInvalid)
                throw new ObjectDisposedException("op");
            if(IsInvalid)
                throw new ObjectDisposedException("Dsp");
            // 1 means op now holds a finished packet and 0 means none is pending, so call this
            // repeatedly after each Analysis until it returns false.
            var err = _vorbis.vorbis_bitrate_flushpacket(this, op);
            switch (err)
            {
                case VorbisInterop.OvSuccess:
                    return false;
                case 1:
                    return true;
                default:
                    throw new VorbisException(err);
            }
        }

        public void BlockIn(VorbisBlock block)
        {
            if (block == null)
                throw new ArgumentNullException("block");
            if(block.IsInvalid)
                throw new ObjectDisposedException("block");
            if(IsInvalid)
                throw new ObjectDisposedException("Dsp");
            var err = _vorbis.vorbis_synthesis_blockin(this, block);
            if(err != 0)
                throw new VorbisException(err);
        }

        public void Restart()
        {
            if (IsInvalid)
                throw new ObjectDisposedException("Dsp");
            var err = _vorbis.vorbis_synthesis_restart(this);
            if(err != 0)
                throw new VorbisException(err);
        }

        public unsafe int PcmOut(float[] samples, int channels, int offset, int count)
        {
            if(IsInvalid)
                throw new ObjectDisposedException("Dsp");
            // count is measured in interleaved floats, so it must divide evenly by channels. For
            // example, channels = 2 and count = 8 asks for 4 frames.
            if (count % channels != 0)
                throw new ArgumentException("count must be even");
            count /= channels;
            float** pcmChannels;
            // pcmChannels receives one pointer per channel into the decoded audio, and ret is the
            // number of frames available in each.
            var ret = _vorbis.vorbis_synthesis_pcmout(this, &pcmChannels);
            if (ret == 0)
                return 0;
            if (count > ret)
                count = ret;
            
            // Frames are written interleaved: with 2 channels, frame i is stored as left then
            // right and offset advances by 2. Continuing the example, if only 3 frames are ready,
            // 6 floats are written.
            for (var i = 0; i < count; i++) // 'i' for sample number within all channels
            {
                for (var j = 0; j < channels; j++) // 'j' for current channel
                {
                    samples[offset++] = pcmChannels[j][i];
                }
            }
            // Only the frames that were copied are marked as consumed, so any leftovers remain for
            // the next PcmOut.
            var err = _vorbis.vorbis_synthesis_read(this, count);
            if (err != 0)
                throw new VorbisException(err);
            return count * channels;
        }
    }
}
