using System.IO;
using NAudio.Wave;

namespace OggVorbis {
/// <summary>
/// Marshals a Vorbis format, which follows the WaveFormat structure with extra data.
/// </summary>
public class VorbisWaveFormat : WaveFormat {
	/// <summary>
	/// Gets a value indicating whether this <see cref="VorbisWaveFormat"/> is vbr.
	/// </summary>
	/// <value><c>true</c> if vbr; otherwise, <c>false</c>.</value>
	public bool Vbr { get; private set; }

	/// <summary>Gets the VBR quality.</summary>
	/// <value>Quality, in the range of [-.2f, 1.0f]</value>
	public float VbrQuality { get; private set; }

	/// <summary>Gets the maximum bitrate.</summary>
	/// <value>The maximum bitrate.</value>
	public int MaxBitrate { get; private set; }

	/// <summary>Gets the nominal bitrate.</summary>
	/// <value>The nominal bitrate.</value>
	public int NominalBitrate { get; private set; }

	/// <summary>Gets the minimum bitrate.</summary>
	/// <value>The minimum bitrate.</value>
	public int MinBitrate { get; private set; }

	/// <summary>
	/// All public constructors end here. Bitrate fields use -1 for no limit, and VBR formats leave
	/// all three at -1.
	/// </summary>
	private VorbisWaveFormat(
		int sampleRate, int channels, bool vbr, float vbrQuality, int maxBitrate, int nominalBitrate, int minBitrate)
			: base(sampleRate, 32, channels) {
		Vbr = vbr;
		VbrQuality = vbrQuality;
		MaxBitrate = maxBitrate;
		NominalBitrate = nominalBitrate;
		MinBitrate = minBitrate;
		// The base constructor describes 32-bit samples. Switching the tag afterwards marks them
		// as IEEE float rather than integer PCM.
		waveFormatTag = WaveFormatEncoding.IeeeFloat;
	}

	/// <summary>VorbisFormat initializer</summary> 
	/// <remarks>48k 2 channel VBR</remarks>
	public VorbisWaveFormat() : this(48000, 2, true, .8f, -1, -1, -1) {
	}

	/// <summary>Reads a VorbisFormat from a binary reader.</summary> 
	public VorbisWaveFormat(BinaryReader br)
		: base(br) {
		// Reads the extension in the order Serialize writes it: a VBR flag, then either the
		// quality or the max, nominal and min bitrates.
		Vbr = br.ReadBoolean();
		if (Vbr) {
			VbrQuality = br.ReadSingle();
			MaxBitrate = -1;
			NominalBitrate = -1;
			MinBitrate = -1;
		} else {
			VbrQuality = 0f;
			MaxBitrate = br.ReadInt32();
			NominalBitrate = br.ReadInt32();
			MinBitrate = br.ReadInt32();
		}
	}

	/// <summary>Creates a new VORBIS wave format.</summary>
	/// <param name="sampleRate">Sample rate.</param>
	/// <param name="channels">Number of channels.</param>
	public VorbisWaveFormat(int sampleRate, int channels) : this(sampleRate, channels, 0f) {
	}

	/// <summary>Creates a new VBR VORBIS wave format.</summary>
	/// <param name="sampleRate">Sample rate.</param>
	/// <param name="channels">Number of channels.</param>
	/// <remarks>Quality is in the range [-.2f,1.0f]</remarks>
	public VorbisWaveFormat(int sampleRate, int channels, float vbrQuality) : this(sampleRate, channels, true, vbrQuality, -1, -1, -1) {
	}

	/// <summary>Creates a new CBR VORBIS wave format.</summary>
	/// <param name="sampleRate">Sample rate.</param>
	/// <param name="channels">Number of channels.</param>
	/// <param name="nominalBitrate">Target bitrate.</param>
	public VorbisWaveFormat(int sampleRate, int channels, int nominalBitrate) : this(sampleRate, channels, -1, nominalBitrate, -1) {
	}

	/// <summary>Creates a new ABR VORBIS wave format.</summary>
	/// <param name="sampleRate">Sample rate.</param>
	/// <param name="channels">Number of channels.</param>
	/// <param name="maxBitrate">Maximum bitrate. No maximum if -1</param>
	/// <param name="nominalBitrate">Target bitrate. No target if -1</param>
	/// <param name="minBitrate">Minimum bitrate. No minimum if -1</param>
	public VorbisWaveFormat(int sampleRate, int channels, int maxBitrate, int nominalBitrate, int minBitrate)
		: this(sampleRate, channels, false, 0f, maxBitrate, nominalBitrate, minBitrate) {
	}

	/// <summary>Write the WAVEFORMATEX structure to the specified binary writer.</summary>
	public override void Serialize(BinaryWriter writer) {
		// The extension follows the base fields and must stay in step with the BinaryReader
		// constructor.
		base.Serialize(writer);
		writer.Write(Vbr);
		if (Vbr) {
			writer.Write(VbrQuality);
		} else {
			writer.Write(MaxBitrate);
			writer.Write(NominalBitrate);
			writer.Write(MinBitrate);
		}
	}
}
}
