using MiriLia.NsModules;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.NsEnvironment.AudioProcessing;
using NAudio.Wave;

namespace MiriLia.Tests;

/// <summary>
/// Audio playback's data path: the recordings of a session, stored with the new project as its
/// audio source, read back from an offset through the low/high-pass filter (BiQuadFilterSampleProvider).
/// </summary>
[Collection("TimeSerie.DatabaseFolder")]
public class AudioTests
{
    static readonly DateTime T0 = new(2026, 1, 1, 10, 0, 0);
    const int Fs = 48000;

    /// <summary>One second of a 5 kHz sine of amplitude 0.5, as a mono 32-bit float WAV.</summary>
    static byte[] Wav()
    {
        var stream = new MemoryStream();
        using (var writer = new WaveFileWriter(stream, WaveFormat.CreateIeeeFloatWaveFormat(Fs, 1)))
            writer.WriteSamples(Enumerable.Range(0, Fs).Select(i => (float)(0.5 * Math.Sin(2 * Math.PI * 5000 * i / Fs))).ToArray(), 0, Fs);
        return stream.ToArray();
    }

    static double Rms(ISampleProvider campioni, out int n)
    {
        var buffer = new float[Fs];
        n = campioni.Read(buffer.AsSpan());
        // The last 0.1 s, past the filter's start-up.
        return Math.Sqrt(buffer.Skip(n - Fs / 10).Take(Fs / 10).Average(v => (double)v * v));
    }

    [Theory]
    [InlineData(BiQuadFilterType.LowPass, 0.0012, 0.0018)]
    [InlineData(BiQuadFilterType.HighPass, 0.99, 1.01)]
    public void Recording_of_the_audio_source_is_read_from_the_offset_through_the_filter(BiQuadFilterType filtro, double min, double max)
    {
        TimeSerie.DatabaseFolder = Path.Combine(Path.GetTempPath(), "MiriLiaTests", Guid.NewGuid().ToString());
        var dl5 = new Dl5();
        dl5.SoundTimeSeries.Add(new Dl5SoundTimeSerie
        {
            name = "WAV",
            values = [new Dl5SoundTimeSerieValue { From = T0, To = T0.AddSeconds(1), attachments = [new Dl5SoundTimeSerieValueAttachment { name = "r.wav", attachment = Wav() }] }]
        });
        var project = TimeSerie.CreaProgetto(new Project { Name = "P" }, [dl5]);
        var audio = Assert.Single(project.Sorgenti);

        var registrazione = Assert.Single(TimeSerie.GetRegistrazioni(project.Id, audio.Id));
        var rmsPieno = Rms(registrazione.Leggi(TimeSpan.FromSeconds(0.5)), out int n);
        var rmsFiltrato = Rms(registrazione.Leggi(TimeSpan.FromSeconds(0.5), filtro, 200), out _);

        // Half a second is left after the offset. The sine's RMS is 0.5/√2; a 2nd-order Butterworth
        // (Q = 0.707) at 200 Hz, bilinear at 48 kHz: |H| = 1/√(1 + r⁴) with
        // r = tan(π·5000/48000)/tan(π·200/48000) = 25.93 for the low pass (|H| = 0.00149) and
        // 1/r for the high pass (|H| ≈ 1).
        Assert.Equal(Fs / 2, n);
        Assert.Equal(0.5 / Math.Sqrt(2), rmsPieno, 3);
        Assert.InRange(rmsFiltrato / rmsPieno, min, max);
    }
}
