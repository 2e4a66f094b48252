using MiriLia.NsModules.Db;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.Interfaces;

/// <summary>
/// What SetLivelli computes the levels of: the series parameterName of the document parameter (the
/// source's levels are kept under parameter), over the source intervals inside the slots fasce.
/// </summary>
public class SetLivelliParameters
{
    public SetLivelliParameters(Sorgente s, string parameterName, string parameter, double periodo, UnitàDiMisura um,
        List<IntervalloDateTime> maschere, List<double> bands, List<FasciaOraria> fasce, bool unisciIntervalli,
        TimeSpan? durataCalcolo, TimeHistory loadedSerie, bool enableLeq = false, List<double> percentili = null)
    {
        this.s = s;
        this.parameterName = parameterName;
        this.parameter = parameter;
        this.periodo = periodo;
        this.um = um;
        this.maschere = maschere;
        this.bands = bands;
        this.fasce = fasce;
        this.unisciIntervalli = unisciIntervalli;
        this.durataCalcolo = durataCalcolo;
        this.loadedSerie = loadedSerie;
        this.enableLeq = enableLeq;
        this.percentili = percentili;
    }

    public Sorgente s { get; }
    public string parameterName { get; }
    public string parameter { get; }
    /// <summary>Sampling period in milliseconds.</summary>
    public double periodo { get; }
    public UnitàDiMisura um { get; }
    public List<IntervalloDateTime> maschere { get; }
    public List<double> bands { get; }
    public List<FasciaOraria> fasce { get; }
    public bool unisciIntervalli { get; }
    /// <summary>Duration the Leq is spread over (none: no spread Leq).</summary>
    public TimeSpan? durataCalcolo { get; }
    /// <summary>The series when already loaded (otherwise it is read from the database).</summary>
    public TimeHistory loadedSerie { get; }
    public bool enableLeq { get; }
    public List<double> percentili { get; }
}

/// <summary>Inputs of the environmental level LA of a source in a time slot.</summary>
public class CalcolaLivelloAmbientaleParameters
{
    public CalcolaLivelloAmbientaleParameters(Sorgente sorgente, MeasureDoc md, FasciaOraria fo, TimeSpan durataSorgente,
        List<IntervalloDateTime> maschere, TimeSpan? durataMisura, bool unisciIntervalli, TimeHistory loadedSerie, List<double> percentili)
    {
        Sorgente = sorgente;
        Md = md;
        Fo = fo;
        DurataSorgente = durataSorgente;
        Maschere = maschere;
        DurataMisura = durataMisura;
        UnisciIntervalli = unisciIntervalli;
        LoadedSerie = loadedSerie;
        Percentili = percentili;
    }

    public Sorgente Sorgente { get; }
    public MeasureDoc Md { get; }
    /// <summary>The time slot (none: the whole measurement, of length DurataMisura).</summary>
    public FasciaOraria Fo { get; }
    /// <summary>Time the source is active.</summary>
    public TimeSpan DurataSorgente { get; }
    public List<IntervalloDateTime> Maschere { get; }
    public TimeSpan? DurataMisura { get; }
    public bool UnisciIntervalli { get; }
    public TimeHistory LoadedSerie { get; }
    public List<double> Percentili { get; }
    /// <summary>Set by CalcolaLivelloAmbientale: the source time found in the slot.</summary>
    public TimeSpan DurataNelPeriodo { get; set; }
}

/// <summary>Inputs of the corrected level LC = LA + Ki + Kt + Kb + partial-time term.</summary>
public class CalcolaLivelloCorrettoParameters
{
    public Sorgente s { get; set; }
    public MeasureDoc md { get; set; }
    public FasciaOraria fo { get; set; }
    public TimeSpan durataSorgente { get; set; }
    public List<IntervalloDateTime> maschere { get; set; }
    public TimeSpan? durataMisura { get; set; }
    public bool unisciIntervalli { get; set; }
    public TimeHistory loadedSerie { get; set; }
    public List<double> percentili { get; set; }
    public Normativa normativa { get; set; }
    /// <summary>Applies the partial-time term (-5 dB up to 15 min, -3 dB up to 60 min).</summary>
    public bool bonusTempoParziale { get; set; }

    /// <summary>
    /// The inputs for source s in slot fo: the source's time inside the slot (its Leq is over that part), the
    /// partial-time term only in the day reference period (DM 16/3/1998).
    /// </summary>
    public static CalcolaLivelloCorrettoParameters PerFascia(Sorgente s, MeasureDoc md, FasciaOraria fo, TimeHistory serie,
        Normativa normativa, List<IntervalloDateTime> maschere, bool bonusTempoParziale) => new()
    {
        s = s,
        md = md,
        fo = fo,
        durataSorgente = Sorgente.DurataIntervalli(s.Intervalli?.SelectMany(i => fo.Maschera(i)).Select(m => m.Intervallo).ToList()),
        maschere = maschere,
        loadedSerie = serie,
        normativa = normativa,
        bonusTempoParziale = bonusTempoParziale && fo.Diurna
    };
}

public class RiepilogoLivelliAmbientali
{
    public double LA { get; set; }
    public double LAeq { get; set; }
    public double LC { get; set; }
    public double Ki { get; set; }
    public double Kt { get; set; }
    public double Kb { get; set; }
    public TimeSpan DurataNelPeriodo { get; set; }
    public SingolaTonale Tonale { get; set; }
    public ImpulsiSorgente Impulsi { get; set; }
}

/// <summary>A daily time slot; Durata is its length in ticks (a slot past midnight ends the next day).</summary>
public class TimeSlot
{
    public string Name { get; set; }
    /// <summary>Start and end time of day (the date part is ignored).</summary>
    public DateTime Start { get; set; }
    public DateTime End { get; set; }

    public long Durata => (End.TimeOfDay > Start.TimeOfDay ? End.TimeOfDay - Start.TimeOfDay : End.TimeOfDay - Start.TimeOfDay + TimeSpan.FromDays(1)).Ticks;
}

public interface IAnalysisSources
{
    Sorgente GetSources(string docId, SourceParameters pars);
    TimeSpan SetLivelli(SetLivelliParameters par);
    double CalcolaLivelloAmbientale(CalcolaLivelloAmbientaleParameters pars);
    RiepilogoLivelliAmbientali CalcolaLivelloCorretto(CalcolaLivelloCorrettoParameters pars);
    Dictionary<LivelliSorgente, object> GetLivelliPerIntervallo(IntervalloDateTime intervallo, TimeHistory misuraIntera);
}

public interface IStatisticsAnalysis
{
    AnalisiStatisticaResult DistribuzioneProbabilità(StatisticParameters pars, Sorgente s, string documentId, Intervallo<decimal> classiUtili = null);
    AnalisiStatisticaResult DistribuzioneProbabilitàTemporale(StatisticParameters pars, Sorgente s, string misuraName, string documentId);
    AnalisiStatisticaResult ProbabilitàCumulativa(AnalisiStatisticaResult dp, Sorgente s, string documentId);
    AnalisiStatisticaResult CalcoloPercentili(StatisticParameters pars, AnalisiStatisticaResult pc, Sorgente s, string documentId);
    double SingoloPercentile(decimal classRange, double level, double[] values);
    double DensitàProbabilità(AnalisiStatisticaResult distribuzione, Intervallo<double> range);
    double[] CalcolaPercentiliPerBanda(StatisticParameters par, OctaveMeasureDoc omd, TimeHistory thLoaded, Sorgente s, double banda, string docId, UnitàDiMisura um);
    AnalisiStatisticaResult SpectralStatisticPerPeriod(StatisticParameters par, Sorgente s, string analisiName, string docId, OctaveMeasureDoc omd, UnitàDiMisura um);
}

public interface ILden
{
    LdenResult Lden(IEnumerable<FasciaOraria> fasce, TimeHistory misura, IntervalloDateTime intervalloGenerale, string parameterName,
        Sorgente s, IAnalysisSources analisiSorgenti, UnitàDiMisura um, List<IntervalloDateTime> maschere);
}
