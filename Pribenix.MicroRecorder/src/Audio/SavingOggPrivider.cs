/*
 * Passes audio from a wrapped provider through unchanged and copies each block it reads into a
 * Vorbis file. A read with a count of zero closes the writer. The isWriterDisposed flag keeps the
 * writer from being closed twice, and reads after that still return data but write nothing.
 */
using System;
using NAudio.Wave;
using OggVorbis;

namespace Pribenix.MicroRecorder.Audio
{
    public class SavingOggPrivider : IWaveProvider, IDisposable
    {
        private readonly IWaveProvider sourceWaveProvider;
        private readonly VorbisFileWriter writer;
        private bool isWriterDisposed;

        public SavingOggPrivider(IWaveProvider sourceWaveProvider, string oggFilePath)
        {
            this.sourceWaveProvider = sourceWaveProvider;
            // continueFromEnd false starts a new file rather than appending to an existing one.
            this.writer = new VorbisFileWriter(oggFilePath, sourceWaveProvider.WaveFormat, continueFromEnd:false);
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            int read = this.sourceWaveProvider.Read(buffer, offset, count);
            if (count > 0 && !this.isWriterDisposed)
            {
                this.writer.Write(buffer, offset, read);
            }
            if (count == 0)
            {
                // A zero-count read ends writing here, so callers do not have to call Dispose
                // themselves.
                Dispose();
            }
            return read;
        }


        public WaveFormat WaveFormat
        {
            get { return this.sourceWaveProvider.WaveFormat; }
        }

        public void Dispose()
        {
            if (!this.isWriterDisposed)
            {
                this.isWriterDisposed = true;
                this.writer.Dispose();
            }
        }
    }
}
