using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using NAudio.Wave;
using OggVorbis.Interop;

namespace OggVorbis {
/// <summary>
/// A .NET class for writing .vorbis file streams.
/// </summary>
public class VorbisFileWriter : Stream, ISampleWriter {
	private readonly WaveFormat _format;
	private readonly Stream _outStream;
	private readonly string _filename;
	private VorbisInfo _info;
	private VorbisComment _comment;
	private VorbisDsp _dsp;
	private OggStream _stream;
	private VorbisBlock _block;
	private OggPacket _packet;
	private OggPage _page;
	private bool _finalized;
	private bool _started;
	/// <summary>
	/// An int rather than a bool, so Dispose can test and set it atomically with
	/// Interlocked.Exchange.
	/// </summary>
	private int _disposed;
	private readonly Dictionary<string, string> _headers;
	private readonly bool _ownStream;
	private readonly float[] _writeBuffer;
	private ILog _log;
	private readonly IVorbis _vorbis;
	private readonly IOgg _ogg;

	/// <summary>All comments.</summary>
	/// <value>All comments in the file.</value>
	public IEnumerable<KeyValuePair<string, string>> AllHeaders { get { return _headers; } }

	/// <summary>
	/// Gets a value indicating whether content can be read from this stream.
	/// </summary>
	/// <returns>true if the stream supports reading; otherwise, false.</returns>
	public override bool CanRead { get { return false; } }

	/// <summary>
	/// Gets a value indicating whether the current stream supports seeking.
	/// </summary>
	/// <returns>true if the stream supports seeking; otherwise, false.</returns>
	public override bool CanSeek { get { return false; } }

	/// <summary>
	/// Gets a value indicating whether content can be written to the stream.
	/// </summary>
	/// <returns>true if the stream supports writing; otherwise, false.</returns>
	public override bool CanWrite { get { return true; } }

	/// <summary>
	/// If this writer was constructed with a filename, gets that filename, otherwise, null.
	/// </summary>
	public string Filename { get { return _filename; } }

	/// <summary>
	/// When overridden in a derived class, gets the length in bytes of the stream.
	/// </summary>
	/// <returns>A long value representing the length of the stream in bytes.</returns>
	/// <exception cref="T:System.NotSupportedException">A class derived from Stream does not support seeking. </exception>
	/// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed. </exception>
	public override long Length { get { return _outStream.Length; } }

	/// <summary>
	/// When overridden in a derived class, gets or sets the position within the current stream.
	/// </summary>
	/// <returns>The current position within the stream.</returns>
	/// <exception cref="T:System.IO.IOException">An I/O error occurs.</exception>
	/// <exception cref="T:System.NotSupportedException">The stream does not support seeking. </exception> 
	/// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed. </exception>
	public override long Position { get { return _outStream.Position; } set { throw new NotSupportedException(); } }

	/// <summary>WaveFormat of this stream</summary>
	public WaveFormat WaveFormat { get { return _format; } }

	/// <summary>Initializes the Vorbis file writer.</summary>
	/// <param name="outStream">Stream to write to.</param>
	/// <param name="format">Format for file.</param>
	public VorbisFileWriter(Stream outStream, WaveFormat format) : this(outStream, format, true) {
	}

	/// <summary>Initializes the Vorbis file writer.</summary>
	/// <param name="outStream">Stream to write to.</param>
	/// <param name="format">Format for file.</param>
	/// <param name="ownStream"><see langword="true" /> to own the stream; otherwise, <see langword="false" />.</param>
	/// <param name="loggingService">Logging service.</param>
	public VorbisFileWriter(Stream outStream, WaveFormat format, bool ownStream, ILoggingService loggingService)
		: this(outStream, format, ownStream) {
		// Set after the chained constructor has finished. The other constructors leave _log null.
		_log = loggingService.GetLogger(GetType());
	}

	/// <summary>Initializes the Vorbis file writer.</summary>
	/// <param name="filename">Filename to write to.</param>
	/// <param name="format">Format for file.</param>
	/// <param name="continueFromEnd">Continue writing to the end of the given file.</param>
	public VorbisFileWriter(string filename, WaveFormat format, bool continueFromEnd = false)
		: this(OpenFile(filename, continueFromEnd), format) {
		// Chains through the two-argument constructor, so the writer owns the FileStream and
		// closes it on dispose.
		_filename = filename;
	}

	/// <summary>
	/// Field initializers run before any constructor body, so the FIFO exists whichever constructor
	/// is used.
	/// </summary>
	private readonly Fifo _fifo = new Fifo();

	/// <summary>Initializes the Vorbis file writer.</summary>
	/// <param name="outStream">Stream to write to.</param>
	/// <param name="format">Format for file.</param>
	/// <param name="ownStream"><see langword="true" /> to own the stream; otherwise, <see langword="false" />.</param>
	public VorbisFileWriter(Stream outStream, WaveFormat format, bool ownStream) {
		if (outStream == null) throw new ArgumentNullException("outStream");
		if (format == null) throw new ArgumentNullException("format");
		_ogg = VorbisInterop.DefaultOgg;
		_vorbis = VorbisInterop.DefaultVorbis;
		_outStream = outStream;
		_format = format;
		_ownStream = ownStream;
		// Holds 1024 frames of interleaved samples, for example 2048 floats for stereo.
		_writeBuffer = new float[1024 * format.Channels];
		// Every file gets an Encoder tag unless it is removed before the header is written. Adding
		// another Encoder key throws.
		_headers = new Dictionary<string, string>() { { "Encoder", "TORLATIX" } };
		_packet = new OggPacket(_vorbis);
		_page = new OggPage(_ogg);
		_info = new VorbisInfo(_vorbis);
		// A VorbisWaveFormat selects VBR quality or bitrate limits; any other WaveFormat is
		// encoded as VBR at quality .8.
		var vbrFormat = format as VorbisWaveFormat;
		if (vbrFormat != null) {
			if (vbrFormat.Vbr) _info.EncodeInitVbr(vbrFormat.Channels, vbrFormat.SampleRate, vbrFormat.VbrQuality);
			else _info.EncodeInit(vbrFormat.Channels, vbrFormat.SampleRate, vbrFormat.MaxBitrate, vbrFormat.NominalBitrate, vbrFormat.MinBitrate);
		} else {
			_info.EncodeInitVbr(format.Channels, format.SampleRate, .8f);
		}
		// Encoder setup must be complete before the DSP state is built from _info, and the block
		// needs the DSP state.
		_dsp = new VorbisDsp(_vorbis, _info, true);
		_block = new VorbisBlock(_vorbis, _dsp);
	}

	/// <summary>Creates a file.</summary>
	/// <param name="filename">Vorbis file to create.</param>
	/// <param name="sourceProvider">Wave source to pull samples from.</param>
	public static void CreateVorbisFile(string filename, IWaveProvider sourceProvider ) {
		if( filename == null )
			throw new ArgumentNullException( "filename" );
		if( filename.IndexOfAny( Path.GetInvalidPathChars() ) >= 0 )
			throw new ArgumentException( "Invalid chars in filename" );
		var full = Path.GetFullPath( filename );
		if( !Directory.Exists( Path.GetDirectoryName( full ) ) )
			throw new ArgumentException( "Directory " + Path.GetDirectoryName( full ) + " not found" );
		if( sourceProvider == null )
			throw new ArgumentNullException( "sourceProvider" );
		// The third argument is continueFromEnd, not ownStream, so the writer opens and owns the
		// file. Disposing it writes the headers if needed and finalizes the stream.
		using (var fileWriter = new VorbisFileWriter(full, sourceProvider.WaveFormat, false)) {
			var buffer = new byte[4096 * 4];
			// Loops until the provider returns 0 bytes. Each chunk passes through Write, which
			// converts it with the source's WaveFormat, also used as the writer's format. Each read
			// asks for whole frames, as 4096 bytes are no whole number of 3- or 6-byte frames. A read
			// that ends inside a frame keeps that part at the buffer's start for the next read.
			var count = 4096 - 4096 % sourceProvider.WaveFormat.BlockAlign;
			int kept = 0;
			int read = sourceProvider.Read(buffer, 0, count);
			while (read > 0) {
				read += kept;
				kept = read % sourceProvider.WaveFormat.BlockAlign;
				fileWriter.Write( buffer, 0, read - kept );
				Array.Copy( buffer, read - kept, buffer, 0, kept );
				read = sourceProvider.Read( buffer, kept, count );
			}
		}
	}

	private static Stream OpenFile( string filename, bool continueFromEnd ) {
		if( filename == null )
			throw new ArgumentNullException( "filename" );
		if( filename.IndexOfAny( Path.GetInvalidPathChars() ) >= 0 )
			throw new ArgumentException( "Invalid chars in filename" );
		var full = Path.GetFullPath( filename );
		if( !Directory.Exists( Path.GetDirectoryName( full ) ) )
			throw new ArgumentException( "Directory " + Path.GetDirectoryName( full ) + " not found" );
		// FileMode.Create truncates any existing file, FileMode.Append writes after its end, and
		// FileShare.Read lets others read it while it is being written.
		return new FileStream( full, continueFromEnd ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read );
	}

	/// <summary>Adds a header tag.</summary>
	/// <param name="key">The header key.</param>
	/// <param name="value">The header value.</param>
	/// <exception cref="ArgumentNullException"><paramref name="key"/> is <see langword="null" /> or the empty string.</exception>
	/// <exception cref="ArgumentNullException"><paramref name="value"/> is <see langword="null" /> or the empty string.</exception>
	/// <exception cref="InvalidOperationException">Headers cannot be added after <see cref="WriteHeader"/> is called.</exception>
	[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0" )]
	[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1" )]
	public void AddHeader( string key, string value ) {
		if( string.IsNullOrEmpty( key ) )
			throw new ArgumentNullException( "key" );
		if( string.IsNullOrEmpty( value ) )
			throw new ArgumentNullException( "value" );
		// Once the header packets are built, tags can no longer reach the file.
		if( _started )
			throw new InvalidOperationException( "Stream already started" );
		// Dictionary.Add throws ArgumentException if the key is already present.
		_headers.Add( key, value );
	}

	/// <summary>Gets a header tag.</summary>
	/// <param name="key">The header key.</param>
	/// <returns>The header value.</returns>
	[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0" )]
	public string GetHeader( string key ) {
		if( string.IsNullOrEmpty( key ) )
			throw new ArgumentNullException( "key" );
		// A missing key throws KeyNotFoundException.
		return _headers[ key ];
	}

	/// <summary>Removes a header tag.</summary>
	/// <param name="key">The header key.</param>
	/// <exception cref="ArgumentNullException"><paramref name="key"/> is <see langword="null" /> or the empty string.</exception>
	/// <exception cref="InvalidOperationException">Headers cannot be removed after <see cref="WriteHeader"/> is called.</exception>
	[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0" )]
	public void RemoveHeader( string key ) {
		if( string.IsNullOrEmpty( key ) )
			throw new ArgumentNullException( "key" );
		if( _started )
			throw new InvalidOperationException( "Stream already started" );
		// Removing a missing key does nothing.
		_headers.Remove( key );
	}

	/// <summary>Clears all header tags.</summary>
	/// <exception cref="InvalidOperationException">Headers cannot be cleared after <see cref="WriteHeader"/> is called.</exception>
	public void ClearHeaders() {
		if( _started )
			throw new InvalidOperationException( "Stream already started" );
		_headers.Clear();
	}

	/// <summary>
	/// Starts the file, writing out the headers. No more headers can be added afterwards.
	/// Useful if you want the header to go out now and write samples later.
	/// </summary>
	public void WriteHeader() {
		StartFile(AllHeaders);
	}

	/// <summary>
	/// Builds the three Vorbis header packets and writes them out. Runs at most once per writer.
	/// </summary>
	private void StartFile( IEnumerable<KeyValuePair<string, string>> headers ) {
		if( _started )
			return;
		// Set before any work, so a failure below still leaves the writer marked as started, and
		// later calls return at once.
		_started = true;

		using (var header_main = new OggPacket(_vorbis))
			using (var header_comm = new OggPacket(_vorbis))
				using (var header_code = new OggPacket(_vorbis)) {
					_comment = new VorbisComment(_vorbis);
					if (headers != null) {
						foreach (var kvp in headers) {
							_comment.AddTag(kvp.Key, kvp.Value);
						}
					}

					// Produces the identification, comment and codebook packets, which must enter
					// the stream in exactly this order.
					_dsp.Headerout(_comment, header_main, header_comm, header_code);

					_stream = new OggStream(_ogg);
					_stream.PacketIn(header_main);
					_stream.PacketIn(header_comm);
					_stream.PacketIn(header_code);
				}

		// Flushing forces the header pages out now, so audio packets start on a fresh page after
		// them.
		while (_stream.Flush(_page))
			WriteOut(_page);
	}

	private void WriteOut(OggPage og) {
		// An Ogg page is its header bytes immediately followed by its body.
		byte[] header = og.Header();
		_outStream.Write(header, 0, header.Length);
		byte[] body = og.Body();
		_outStream.Write(body, 0, body.Length);
	}

	/// <summary>
	/// Clears all buffers for this stream and causes any buffered data to be written to the underlying device.
	/// </summary>
	public override void Flush() {
		// Sends even a partial block to the encoder, then forces out any pending pages.
		WriteFromFifo(true);
		// Before the file starts there is no Ogg stream and nothing to force out.
		while (_stream != null && _stream.Flush(_page))
			WriteOut(_page);
		_outStream.Flush();
	}

	/// <summary>
	/// When overridden in a derived class, reads a sequence of bytes from the current stream and advances the position within the stream by the number of bytes read.
	/// </summary>
	/// <returns>The total number of bytes read into the buffer. This can be less than the number of bytes requested if that many bytes are not currently available, or zero (0) if the end of the stream has been reached.</returns>
	/// <param name="buffer">An array of bytes. When this method returns, the buffer contains the specified byte array with the values between <paramref name="offset"/> and (<paramref name="offset"/> + <paramref name="count"/> - 1) replaced by the bytes read from the current source. </param>
	/// <param name="offset">The zero-based byte offset in <paramref name="buffer"/> at which to begin storing the data read from the current stream. </param>
	/// <param name="count">The maximum number of bytes to be read from the current stream. </param>
	/// <exception cref="T:System.ArgumentException">The sum of <paramref name="offset"/> and <paramref name="count"/> is larger than the buffer length. </exception>
	/// <exception cref="T:System.ArgumentNullException">
	///   <paramref name="buffer"/> is null. </exception>
	/// <exception cref="T:System.ArgumentOutOfRangeException">
	///   <paramref name="offset"/> or <paramref name="count"/> is negative. </exception>
	/// <exception cref="T:System.IO.IOException">An I/O error occurs.</exception>
	/// <exception cref="T:System.NotSupportedException">The stream does not support reading. </exception>
	/// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed. </exception>
	/// <filterpriority>1</filterpriority>
	public override int Read(byte[] buffer, int offset, int count) {
        throw new NotSupportedException();
	}

	/// <summary>
	/// When overridden in a derived class, sets the position within the current stream.
	/// </summary>
	/// <returns>
	/// The new position within the current stream.
	/// </returns>
	/// <param name="offset">A byte offset relative to the <paramref name="origin"/> parameter.</param>
	/// <param name="origin">A value of type <see cref="T:System.IO.SeekOrigin"/> indicating the reference point used to obtain the new position.</param>
	/// <exception cref="T:System.IO.IOException">An I/O error occurs.</exception>
	/// <exception cref="T:System.NotSupportedException">The stream does not support seeking, such as if the stream is constructed from a pipe or console output.</exception>
	/// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed.</exception>
	/// <filterpriority>2</filterpriority>
	public override long Seek(long offset, SeekOrigin origin) {
        throw new NotSupportedException();
	}

	/// <summary>
	/// When overridden in a derived class, sets the length of the current stream.
	/// </summary>
	/// <param name="value">The desired length of the current stream in bytes.</param>
	/// <exception cref="T:System.IO.IOException">An I/O error occurs.</exception>
	/// <exception cref="T:System.NotSupportedException">The stream does not support both writing and seeking, such as if the stream is constructed from a pipe or console output.</exception>
	/// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed.</exception>
	/// <filterpriority>2</filterpriority>
	public override void SetLength(long value) {
        throw new NotSupportedException();
	}

	/// <summary>Releases the unmanaged resources used by the <see cref="T:System.IO.Stream"/> and optionally releases the managed resources.</summary>
	/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
	protected override void Dispose(bool disposing) {
		// Base Stream disposal runs first. The Interlocked flag then makes the rest run only once,
		// even if Dispose is called again or concurrently.
		base.Dispose(disposing);
		if( Interlocked.Exchange( ref _disposed, 1 ) != 0 )
			return;
		try {
			// A writer that never received samples still writes its headers to the output.
			StartFile( _headers );
			// Finalization writes to the output stream, so it has to happen before an owned stream
			// is closed.
			FinalizeRecord();
		} finally {
			// Runs even when the output failed, for example on a full disk.
			if( _ownStream ) _outStream.Close();
			// Native wrappers are released only after the encoder has finished with them, and each
			// reference is cleared.
			if( _stream != null ) _stream.Dispose();
			_stream = null;
			if( _block != null ) _block.Dispose();
			_block = null;
			if( _dsp != null ) _dsp.Dispose();
			_dsp = null;
			if( _comment != null ) _comment.Dispose();
			_comment = null;
			if( _info != null ) _info.Dispose();
			_info = null;
			if( _page != null ) _page.Dispose();
			_page = null;
			if( _packet != null ) _packet.Dispose();
			_packet = null;
		}
	}

	/// <summary>When overridden in a derived class, writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written.</summary>
	/// <param name="data">An array of bytes. This method copies <paramref name="count"/> bytes from <paramref name="data"/> to the current stream.</param>
	/// <param name="offset">The zero-based byte offset in <paramref name="data"/> at which to begin copying bytes to the current stream.</param>
	/// <param name="count">The number of bytes to be written to the current stream.</param>
	/// <exception cref="T:System.ArgumentException">The sum of <paramref name="offset"/> and <paramref name="count"/> is greater than the buffer length. </exception>
	/// <exception cref="T:System.ArgumentNullException">
	///   <paramref name="data"/> is null. </exception>
	/// <exception cref="T:System.ArgumentOutOfRangeException">
	///   <paramref name="offset"/> or <paramref name="count"/> is negative. </exception>
	/// <exception cref="T:System.IO.IOException">An I/O error occurs.</exception>
	/// <exception cref="T:System.NotSupportedException">The stream does not support writing.</exception>
	/// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed. </exception>
	/// <filterpriority>1</filterpriority>
	public override void Write(byte[] data, int offset, int count) {
		// Bytes are converted to floats using this writer's WaveFormat, so their layout must match
		// it. A new buffer is allocated on every call.
		var sampleConverter = new SampleConverter(WaveFormat);
		var samples = new float[sampleConverter.SamplesCount(count)];
		sampleConverter.GetSamples(data, samples, offset, 0, count);
		WriteSamples(samples, 0, samples.Length);
	}

	/// <summary>Writes a block of samples</summary>
	/// <param name="samples">The data to copy from</param>
	/// <param name="offset">The index of the first sample to copy from</param>
	/// <param name="count">The number of samples to write</param>
	/// <exception cref="ArgumentNullException"><paramref name="samples"/> is <see langword="null" /></exception>
	/// <exception cref="ArgumentOutOfRangeException"><paramref name="offset"/> is negative</exception>
	/// <exception cref="ArgumentOutOfRangeException"><paramref name="offset"/> + <paramref name="count"/> exceeds array bounds</exception>
	/// <exception cref="InvalidOperationException"><see cref="FinalizeRecord"/> is already called</exception>
	/// <exception cref="ArgumentException"><paramref name="count"/> is not an exact multiple of the channel count</exception>
	public void WriteSamples(float[] samples, int offset, int count) {
		if (samples == null) throw new ArgumentNullException("samples");
		if (offset < 0) throw new ArgumentOutOfRangeException("offset");
		if (count < 0 || offset + count > samples.Length)
			throw new ArgumentOutOfRangeException("count", "count + offset must be in data");
		if (_finalized)
			throw new InvalidOperationException("stream already finalized");
		// Partial frames are rejected, for example 3 samples for stereo.
		if (count % WaveFormat.Channels != 0)
			throw new ArgumentException("count must be a multiple of channels count");

		// Clamps to [-1, 1] in place, so the caller's array is changed.
		int p = offset;
		for (int i = 0; i < count; i++) {
			if (samples[p] > 1) samples[p] = 1;
			if (samples[p] < -1) samples[p] = -1;
			p++;
		}
		// Headers go out before the first audio, which also freezes the tag set. A zero count
		// still starts the file.
		StartFile( _headers );
		_fifo.Write(samples, offset, count);
		WriteFromFifo(false);
	}

	private void WriteFromFifo(bool flush) {
		// Only whole 1024-frame blocks go to the encoder, and a remainder stays in the FIFO until
		// a flush. The FIFO count is in samples and is divided by Channels to get frames.
		while (_fifo.Available >= _writeBuffer.Length)
			WriteBuffer(_writeBuffer, _fifo.Read(_writeBuffer, 0, _writeBuffer.Length) / WaveFormat.Channels);
		// On flush the remainder is sent too, even if it is shorter than a block. An empty FIFO
		// sends nothing: a write of 0 frames would end the stream, which only FinalizeRecord does.
		if (!flush || _fifo.Available == 0)
			return;
		WriteBuffer(_writeBuffer, _fifo.Read(_writeBuffer, 0, _writeBuffer.Length) / WaveFormat.Channels);
	}

	/// <summary>
	/// Deinterleaves into per-channel encoder buffers: stereo L0 R0 L1 R1 becomes channel 0 = L0 L1
	/// and channel 1 = R0 R1. samples is a frame count of at most 1024.
	/// </summary>
	private unsafe void WriteBuffer(float[] buffer, int samples) {
		var vbuffer = _dsp.Buffer(samples);
		int k = 0;
		var channels = WaveFormat.Channels;
		for (int i = 0; i < samples; i++) {
			for (int j = 0; j < channels; j++) {
				vbuffer[j][i] = buffer[k++];
			}
		}
		_dsp.Wrote(samples);
		ProcessSamples();
	}

	/// <summary>Writes out any unwritten bytes which are required to fill out the file. Must be called when done writing.</summary>
	public void FinalizeRecord() {
		// Repeated calls do nothing. Dispose also calls this.
		if (_finalized)
			return;
		WriteFromFifo(true);
		// A zero-sample Wrote follows the last buffered audio, and ProcessSamples then drains what
		// the encoder still holds.
		_dsp.Wrote(0);
		ProcessSamples();
		_outStream.Flush();
		// Set last. From here on, WriteSamples throws InvalidOperationException.
		_finalized = true;
	}

	/// <summary>
	/// Moves encoder output along. Each finished block is analysed, its packets go into the Ogg
	/// stream, and complete pages are written out.
	/// </summary>
	private void ProcessSamples()
	{
		while (_dsp.BlockOut(_block))
		{
			_block.Analysis();

			while (_dsp.FlushPacket(_packet))
			{
				_stream.PacketIn(_packet);
				bool finished = false;
				while (!finished && _stream.PageOut(_page))
				{
					WriteOut(_page);
					// Stops taking pages once the end-of-stream page has been written.
					finished = _page.Eos;
				}
			}
		}
	}
}
}
