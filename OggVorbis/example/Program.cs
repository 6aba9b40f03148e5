using System;
using NAudio.Wave;
using OggVorbis;

namespace OggVorbis.Example
{
    /// <summary>
    /// Encodes a WAV file to Ogg Vorbis, then decodes the result and prints what it holds.
    /// Usage: OggVorbis.Example input.wav output.ogg
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: OggVorbis.Example input.wav output.ogg");
                return 2;
            }
            using (var wav = new WaveFileReader(args[0]))
            {
                VorbisFileWriter.CreateVorbisFile(args[1], wav);
            }
            using (var reader = new VorbisFileReader(args[1]))
            {
                Console.WriteLine("rate: {0} Hz", reader.WaveFormat.SampleRate);
                Console.WriteLine("channels: {0}", reader.WaveFormat.Channels);
                Console.WriteLine("duration: {0}", reader.TotalTime);
                foreach (var tag in reader.Headers)
                    Console.WriteLine("tag: {0}={1}", tag.Key, tag.Value);
            }
            return 0;
        }
    }
}
