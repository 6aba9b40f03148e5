/*
 * Contract for a disposable sink that accepts ranges of float samples.
 */
using System;

namespace OggVorbis
{
    public interface ISampleWriter : IDisposable
    {
        void WriteSamples(float[] samples, int offset, int count);
    }
}
