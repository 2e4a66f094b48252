using MiriLia.NsModules.NsEnvironment.AudioProcessing;
using MiriLia.NsUtility;
using NAudio.Wave;

namespace MiriLia.NsModules.Db;

/// <summary>An audio recording of a project, kept with its WAV bytes.</summary>
public class RegistrazioneAudio
{
    public string Id { get; set; }
    public string ProjectId { get; set; }
    public string Name { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public byte[] Wav { get; set; }

    /// <summary>The recording's samples from the offset on, through a low- or high-pass filter when one is given.</summary>
    public ISampleProvider Leggi(TimeSpan offset, BiQuadFilterType? filtro = null, float frequenzaTaglio = 0)
    {
        var reader = new WaveFileReader(new MemoryStream(Wav)) { CurrentTime = offset };
        var campioni = reader.ToSampleProvider();
        return filtro is { } tipo ? new BiQuadFilterSampleProvider(campioni, tipo, frequenzaTaglio) : campioni;
    }
}

public static partial class TimeSerie
{
    /// <summary>
    /// Stores the recordings of the session's "WAV" series under the project and gives the audio
    /// source that plays them: one interval per recording, named by the recording's Id; null when
    /// the session has no recording.
    /// </summary>
    public static Sorgente SalvaAudio(string projectId, Dl5 dl5)
    {
        var valori = dl5.SoundTimeSeries.Where(s => s.name == "WAV").SelectMany(s => s.values).ToList();
        if (valori.Count == 0)
            return null;
        var sorgente = new Sorgente { Id = Guid.NewGuid().ToString(), Name = Sorgente.NAME_AUDIO };
        using var session = OpenSession();
        foreach (var valore in valori)
            foreach (var allegato in valore.attachments)
            {
                var registrazione = new RegistrazioneAudio { Id = Guid.NewGuid().ToString(), ProjectId = projectId, Name = allegato.name, Start = valore.From, End = valore.To, Wav = allegato.attachment };
                session.Store(registrazione);
                sorgente.Intervalli.Add(new IntervalloDateTime(valore.From, valore.To) { Id = registrazione.Id });
            }
        session.SaveChanges();
        return sorgente;
    }

    /// <summary>The stored recordings of the source of the project, in time order (none when either is missing).</summary>
    public static List<RegistrazioneAudio> GetRegistrazioni(string projectId, string sorgenteId)
    {
        using var session = OpenSession();
        var sorgente = session.Load<Project>(projectId)?.Sorgenti.FirstOrDefault(s => s.Id == sorgenteId);
        return (sorgente?.Intervalli ?? []).Select(i => session.Load<RegistrazioneAudio>(i.Id)).Where(r => r != null).OrderBy(r => r.Start).ToList();
    }
}
