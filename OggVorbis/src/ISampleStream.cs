using System;
using NAudio.Wave;

namespace OggVorbis
{
    /// <summary>
    /// A sample provider with a known length that can be positioned by time or by sample.
    /// </summary>
    public interface ISampleStream : ISampleProvider, IDisposable
    {
        /// <summary>
        /// Gets or sets currently played time in the stream.
        /// </summary>
        TimeSpan CurrentTime { get; set; }

        /// <summary>
        /// Gets total time of whole stream.
        /// </summary>
        TimeSpan TotalTime { get; }

        /// <summary>
        /// Gets total samples in the stream.
        /// </summary>
        long SampleCount { get; }

        /// <summary>
        /// Veryfies ability to seek to a specific sample. Unforunetly not all files allow to do so.
        /// </summary>
        /// <param name="sample">target sample to seek</param>
        /// <returns>Actually seeked sample or ES_INVALID_SEEK if stream doesn't allow to seek to new position.</returns>
        long SeekSample(long sample);

    }
}
