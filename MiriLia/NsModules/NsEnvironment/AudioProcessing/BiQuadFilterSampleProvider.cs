/*
 * Wraps another NAudio sample source and passes each sample through a low-pass or high-pass biquad
 * filter as it is read. One filter is built per channel so that each channel keeps its own filter
 * state across reads.
 */
using System;
using NAudio.Dsp;
using NAudio.Wave;

namespace MiriLia.NsModules.NsEnvironment.AudioProcessing;

public class BiQuadFilterSampleProvider : ISampleProvider
{
	private readonly ISampleProvider _source;
	private readonly BiQuadFilter[] _filters;

	public WaveFormat WaveFormat => _source.WaveFormat;

	public BiQuadFilterSampleProvider(
			ISampleProvider source,
			BiQuadFilterType type,
			float cutoffHz,
			float q = 0.707f)
	{
		_source = source ?? throw new ArgumentNullException(nameof(source));

		var channels = _source.WaveFormat.Channels;
		_filters = new BiQuadFilter[channels];

		for(var ch = 0; ch < channels; ch++)
			_filters[ch] = CreateFilter(type, _source.WaveFormat.SampleRate, cutoffHz, q);
	}

	private static BiQuadFilter CreateFilter(
			BiQuadFilterType type,
			int sampleRate,
			float cutoffHz,
			float q)
	{
		// Any filter type other than LowPass or HighPass throws NotSupportedException.
		return type switch
		{
			BiQuadFilterType.LowPass => BiQuadFilter.LowPassFilter(sampleRate, cutoffHz, q),
			BiQuadFilterType.HighPass => BiQuadFilter.HighPassFilter(sampleRate, cutoffHz, q),
			_ => throw new NotSupportedException(type.ToString())
		};
	}

	public int Read(Span<float> buffer)
	{
		var read = _source.Read(buffer);
		// A read of zero or less is returned as is, without touching the filter state.
		if(read <= 0)
			return read;

		var channels = _source.WaveFormat.Channels;

		for(var i = 0; i < read; i++)
		{
			// Samples are interleaved, so the index modulo the channel count picks the filter. In
			// stereo, indices 0, 2 and 4 use filter 0, and indices 1, 3 and 5 use filter 1. This
			// mapping holds only if every read starts on a frame boundary.
			var channel = i % channels;
			buffer[i] = _filters[channel].Transform(buffer[i]);
		}

		return read;
	}
}

public enum BiQuadFilterType
{
	LowPass,
	HighPass
}
