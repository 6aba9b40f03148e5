using System;
using System.Collections.Generic;

namespace OggVorbis {
/// <summary>
///   Provides the sample rates, channel counts, qualities and bitrates
///   supported by native Vorbis encoding.
/// </summary>
public static class VorbisRateMapping {
	/// <summary>
	/// The minimum sample rate.
	/// </summary>
	/// <value>Minimum sample rate</value>
	public static int MinimumSampleRate {
		// The first entry is the 8000 band, so this is 8000.
		get { return rates[0].Min; }
	}

	/// <summary>
	/// The maximum samle rate.
	/// </summary>
	/// <value>Maximum sample rate</value>
	public static int MaximumSampleRate {
		// Each band takes rates below its Max, so the last band's Max itself is out of range.
		get { return rates[rates.Length - 1].Max - 1; }
	}

	/// <summary>
	/// Minimum supported channels.
	/// </summary>
	/// <value>Minimum channels</value>
	public static int MinimumChannels {
		get { return 1; }
	}

	/// <summary>
	/// Maximum supported channels.
	/// </summary>
	/// <value>Maximum channels</value>
	public static int MaximumChannels {
		get { return 255; }
	}

	/// <summary>
	/// Gets the minimum quality.
	/// </summary>
	/// <value>The minimum quality.</value>
	public static float MinimumQuality {
		// Every quality table runs from -.2 to 1, so the first entry gives the bounds for all
		// rates.
		get { return rates[0].Quality[0]; }
	}

	/// <summary>
	/// Gets the maximum quality.
	/// </summary>
	/// <value>The maximum quality.</value>
	public static float MaximumQuality {
		get { return rates[0].Quality[rates[0].Quality.Length - 1]; }
	}

	/// <summary>
	/// Maps a requested rate to its table entry. Entries are scanned in order and the first whose
	/// Max exceeds the rate wins, so only the first entry's lower bound is checked. 12000, for
	/// example, lands on the 11025 entry, and both 44100 and 48000 land on the 44100 entry, which
	/// shares its tables with the 48000 one.
	/// </summary>
	private static RateEntry Entry(int sampleRate) {
		if (sampleRate < MinimumSampleRate)
			throw new ArgumentOutOfRangeException("rate too small");
		for (int i = 0; i < rates.Length; i++)
			if (sampleRate < rates[i].Max)
				return rates[i];
		throw new ArgumentOutOfRangeException("rate too large");
	}

	/// <summary>Gets the standard sample rates.</summary>
	/// <returns>The standard sample rates.</returns>
	public static IEnumerable<int> StandardSampleRates() {
		// Yields each entry's nominal rate in table order, 8000 through 96000.
		foreach (RateEntry e in rates)
			yield return e.Rate;
	}

	/// <summary>Gets the standard channels.</summary>
	/// <returns>The standard channels.</returns>
	public static IEnumerable<int> StandardChannels() {
		yield return 1;
		yield return 2;
		yield return 4;
		yield return 6;
	}

	/// <summary>
	/// Returns the minimum allowable bitrate for a sample rate and set of channels.
	/// </summary>
	/// <param name="sampleRate">The desired sample rate.</param>
	/// <param name="channels">The desired number of channels.</param>
	/// <returns>The minimum bitrate, or 0 if the sample rate and channels
	/// configuration cannot be specified in native Vorbis.</returns>
	/// <exception cref="ArgumentOutOfRangeException">
	///   <paramref name="channels" /> is out of range,
	///   or <paramref name="sampleRate" /> is out of range
	/// </exception>
	public static int MinimumBitrate(int sampleRate, int channels) {
		if (channels < MinimumChannels || channels > MaximumChannels)
			throw new ArgumentOutOfRangeException("channels is out of range");
		RateEntry entry = Entry(sampleRate);
		// The 96000 entry has no tables, so it yields 0 rather than an exception.
		if (entry.Mono == null || entry.Stereo == null)
			return 0;
		// Two channels use the Stereo table doubled; any other count scales the Mono table by the
		// channel count. At 44100, one channel gives 28000, two give 32000 and six give 168000.
		return (channels == 2) ? entry.Stereo[0] * 2 : entry.Mono[0] * channels;
	}

	/// <summary>
	/// Returns the maximum allowable bitrate for a sample rate and set of channels.
	/// </summary>
	/// <param name="sampleRate">The desired sample rate.</param>
	/// <param name="channels">The desired number of channels.</param>
	/// <returns>The maximum bitrate, or 0 if the sample rate and channels
	/// configuration cannot be specified in native Vorbis.</returns>
	/// <exception cref="ArgumentOutOfRangeException">
	///   <paramref name="channels" /> is out of range,
	///   or <paramref name="sampleRate" /> is out of range
	/// </exception>
	public static int MaximumBitrate(int sampleRate, int channels) {
		if (channels < MinimumChannels || channels > MaximumChannels)
			throw new ArgumentOutOfRangeException("channels is out of range");
		RateEntry entry = Entry(sampleRate);
		if (entry.Mono == null || entry.Stereo == null)
			return 0;
		return (channels == 2) ? entry.Stereo[entry.Stereo.Length - 1] * 2 : entry.Mono[entry.Mono.Length - 1] * channels;
	}

	/// <summary>Gets the standard bitrates for a quality range and set of channels.</summary>
	/// <param name="sampleRate">The desired sample rate.</param>
	/// <param name="channels">The desired number of channels.</param>
	/// <returns>The standard bitrates.</returns>
	[System.Diagnostics.CodeAnalysis.SuppressMessage(
		"Microsoft.Design",
		"CA1062:Validate arguments of public methods",
		MessageId = "0"
	)]
	public static IEnumerable<int> StandardBitrates(int sampleRate, int channels) {
		// This is an iterator, so these checks and the rate lookup run only when enumeration
		// starts, not at the call.
		if (channels < MinimumChannels || channels > MaximumChannels)
			throw new ArgumentOutOfRangeException("channels is out of range");
		RateEntry entry = Entry(sampleRate);
		// Null tables produce an empty sequence.
		if (entry.Mono != null && entry.Stereo != null)
			foreach (int i in (channels == 2) ? entry.Stereo : entry.Mono)
				yield return (channels == 2) ? i * 2 : i * channels;
	}

	/// <summary>Gets a recommended bitrate, given a sample rate, channel configuration, and quality.</summary>
	/// <param name="sampleRate">The desired sample rate.</param>
	/// <param name="channels">The desired number of channels.</param>
	/// <param name="quality">The approximate desired quality.</param>
	/// <returns>The approximate bitrate for the quality setting, or 0
	/// if no such rate is specified for this sample rate and channel.</returns>
	/// <exception cref="ArgumentOutOfRangeException">
	///   <paramref name="channels" /> is out of range, or
	///   <paramref name="quality" /> is out of range,
	///   or <paramref name="sampleRate" /> is out of range
	/// </exception>
	public static int Bitrate(int sampleRate, int channels, float quality) {
		if (channels < MinimumChannels || channels > MaximumChannels)
			throw new ArgumentOutOfRangeException("channels is out of range");
		// The exact minimum is answered directly, because the loop below starts at index 1 and
		// always needs a lower neighbour.
		if (quality < MinimumQuality)
			throw new ArgumentOutOfRangeException("quality is too small");
		else if (quality == MinimumQuality)
			return MinimumBitrate(sampleRate, channels);
		RateEntry entry = Entry(sampleRate);
		if (entry.Stereo == null || entry.Mono == null)
			return 0;
		// Finds the first quality point at or above the request and interpolates linearly from the
		// point below it. At 44100 stereo with quality .45 this falls between .4 (64000 x 2) and
		// .5 (80000 x 2), giving about 144000. The fraction is truncated before rmin is added.
		for (int i = 1; i < entry.Quality.Length; i++) {
			if (entry.Quality[i] >= quality) {
				double qmax = entry.Quality[i];
				double qmin = entry.Quality[i-1];
				int rmax, rmin;
				if (channels == 2) {
					rmax = entry.Stereo[i] * 2;
					rmin = entry.Stereo[i-1] * 2;
				} else {
					rmax = entry.Mono[i] * channels;
					rmin = entry.Mono[i-1] * channels;
				}
				return (int)((rmax - rmin) * (quality - qmin) / (qmax - qmin)) + rmin;
			}
		}
		// Reached only when quality exceeds the last point, 1.
		throw new ArgumentOutOfRangeException("quality is too large");
	}

	/// <summary>
	/// Half-open [lo, hi) sample-rate bands in Hz, used as each entry's Min and Max.
	/// </summary>
	const int rate_44_lo = 40000;
	const int rate_44_hi = 45000;
	const int rate_48_lo = 45000;
	const int rate_48_hi = 50000;
	const int rate_32_lo = 26000;
	const int rate_32_hi = 40000;
	const int rate_22_lo = 19000;
	const int rate_22_hi = 26000;
	const int rate_16_lo = 15000;
	const int rate_16_hi = 19000;
	const int rate_11_lo = 9000;
	const int rate_11_hi = 15000;
	const int rate_8_lo = 8000;
	const int rate_8_hi = 9000;
	const int rate_96_lo = 50000;
	const int rate_96_hi = 200000;

	// quality to average nominal bitrate maps
	static readonly float[] quality_mapping_44 = new[] { -.2f, -.1f, 0f, .1f, .2f, .3f, .4f, .5f, .6f, .7f, .8f, .9f, 1f };
	/// <summary>
	/// Each quality table must have the same length as the bitrate tables it is paired with in
	/// rates, since Bitrate indexes both with the same i.
	/// </summary>
	static readonly float[] quality_mapping_16 = new[] { -.2f, -.1f, .05f, .5f, 1f };
	static readonly float[] quality_mapping_11 = new[] { -.2f, -.1f, 0.0f, 1f };
	static readonly float[] quality_mapping_8 = new[] { -.2f, -.1f, 0.0f, 1f };

	// quality to bitrate mappings (as selectable mappings
	static readonly int[] rate_mapping_44 = new[] { 16000, 24000, 32000, 40000, 48000, 56000, 64000, 80000, 96000, 112000, 128000, 160000, 250001 };
	/// <summary>
	/// Per-channel bitrates. The _un tables are passed as Mono and the plain ones as Stereo, where
	/// the result is doubled.
	/// </summary>
	static readonly int[] rate_mapping_44_un = new[] { 28000, 40000, 48000, 60000, 70000, 80000, 86000, 96000, 110000, 120000, 140000, 160000, 240001 };

	static readonly int[] rate_mapping_32 = new[] { 14000, 21000, 28000, 35000, 45000, 56000, 60000, 75000, 90000, 100000, 115000, 150000, 190000 };
	static readonly int[] rate_mapping_32_un = new[] { 26000, 32000, 42000, 52000, 64000, 72000, 78000, 86000, 92000, 110000, 120000, 140000, 190000 };

	static readonly int[] rate_mapping_22 = new[] { 14000, 16000, 20000, 44000, 86000 };
	static readonly int[] rate_mapping_22_un = new[] { 22000, 24000, 28000, 50000, 90000 };

	static readonly int[] rate_mapping_16 = new[] { 10000, 12000, 20000, 44000, 86000 };
	static readonly int[] rate_mapping_16_un = new[] { 16000, 18000, 28000, 64000, 100000 };

	static readonly int[] rate_mapping_11 = new[] { 8000, 10000, 13000, 44000 };
	static readonly int[] rate_mapping_11_un = new[] { 14000, 16000, 20000, 50000 };

	static readonly int[] rate_mapping_8 = new[] { 5000, 6000, 9000, 32000 };
	static readonly int[] rate_mapping_8_un = new[] { 8000, 10000, 14000, 42000 };

	/// <summary>
	/// One supported rate band: nominal Rate, the [Min, Max) band it accepts, and per-channel
	/// bitrates parallel to Quality. Null Mono or Stereo means no bitrates are listed.
	/// </summary>
	private class RateEntry {
		public int Rate { get; set; }
		public int Min { get; set; }
		public int Max { get; set; }
		public float[] Quality { get; set; }
		public int[] Mono { get; set; } // increasing
		public int[] Stereo { get; set; } // increasing
		public RateEntry(int rate, int min, int max, float[] quality, int[] mono, int[] stereo) {
			Rate = rate;
			Min = min;
			Max = max;
			Quality = quality;
			Mono = mono;
			Stereo = stereo;
		}
	}

	/// <summary>
	/// Must stay ordered by Max, since Entry returns the first band whose Max exceeds the rate. The
	/// first and last entries also supply the public minimum and maximum sample rates.
	/// </summary>
	private static readonly RateEntry[] rates = new[] {
				new RateEntry( 8000, rate_8_lo, rate_8_hi, quality_mapping_8, rate_mapping_8_un, rate_mapping_8 ),
				new RateEntry( 11025, rate_11_lo, rate_11_hi, quality_mapping_11, rate_mapping_11_un, rate_mapping_11 ),
				new RateEntry( 16000, rate_16_lo, rate_16_hi, quality_mapping_16, rate_mapping_16_un, rate_mapping_16 ),
				new RateEntry( 22050, rate_22_lo, rate_22_hi, quality_mapping_16, rate_mapping_22_un, rate_mapping_22 ),
				new RateEntry( 32000, rate_32_lo, rate_32_hi, quality_mapping_44, rate_mapping_32_un, rate_mapping_32 ),
				new RateEntry( 44100, rate_48_lo, rate_48_hi, quality_mapping_44, rate_mapping_44_un, rate_mapping_44 ),
				new RateEntry( 48000, rate_48_lo, rate_48_hi, quality_mapping_44, rate_mapping_44_un, rate_mapping_44 ),
				new RateEntry( 96000, rate_96_lo, rate_96_hi, quality_mapping_44, null, null ),
	};
}
}
