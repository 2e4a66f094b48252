using MiriLia.NsModules.Interfaces;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.NsIsolation;

/// <summary>
/// Computes the insulation indexes of a partition or a source position (UNI EN ISO 16283) through
/// the insulation engine, with their single-number values (UNI EN ISO 717-1/-2).
/// </summary>
public static class InsulationIndexes
{
    /// <summary>
    /// Fills the container with every index the partition's standard lists for the partition's
    /// kind of noise: per band from the source, receiving and background levels (dB) and the
    /// reverberation times (ms) at the bands, then rated by shifting the reference curve (ISO 717-1
    /// for airborne and facade, ISO 717-2 for impact) read at the reference frequency, with the
    /// adaptation terms added to the value (C and Ctr; CI for impact).
    /// </summary>
    public static void InitIndexes(IAnalysisInsulation analisi, IIndexesContainer container,
        double[] emittente, double[] ricevente, double[] fondo, double[] riverberi, double[] bands,
        Room roomRicevente, Room roomEmittente, BuildingPartition partition,
        Dictionary<double, InsulationReferenceValues> riferimentiAerei,
        Dictionary<double, InsulationReferenceValues> riferimentiImpatto, IndexesParameters pars)
    {
        if (pars != null)
        {
            analisi.A0Lvalue = pars.A0Lvalue ?? analisi.A0L;
            analisi.A0Dvalue = pars.A0Dvalue ?? analisi.A0D;
            analisi.T0Dvalue = pars.T0Dvalue ?? analisi.T0D;
            analisi.ReferenceFrequency = pars.ReferenceFrequency ?? analisi.ReferenceFrequency;
            analisi.SogliaDifferenza1 = pars.SogliaDifferenza1;
            analisi.SogliaDifferenza2 = pars.SogliaDifferenza2;
            analisi.SogliaDifferenzaMin = pars.SogliaDifferenzaMin;
            // Each partition and position keeps its own copy, which the parameters pane edits.
            container.Indexes.Parameters = new IndexesParameters
            {
                A0Lvalue = pars.A0Lvalue, A0Dvalue = pars.A0Dvalue, T0Dvalue = pars.T0Dvalue, ReferenceFrequency = pars.ReferenceFrequency,
                SogliaDifferenza1 = pars.SogliaDifferenza1, SogliaDifferenza2 = pars.SogliaDifferenza2, SogliaDifferenzaMin = pars.SogliaDifferenzaMin
            };
        }
        if (roomRicevente != null)
            analisi.Ricevente = roomRicevente;
        if (roomEmittente != null)
            analisi.Emittente = roomEmittente;

        container.Indexes.Values.Clear();
        container.Indexes.Bands = bands;
        var indici = partition.Normativa?.Indexes.Select(i => i.Key?.ToClassKey()).OfType<IndexEnum>()
            .Where(i => i.ToNoiseType() == partition.NoiseType).Distinct() ?? [];
        foreach (var indice in indici)
        {
            var valori = PerBanda(analisi, indice, emittente, ricevente, fondo, riverberi, partition);
            if (valori == null || valori.Length != bands.Length)
                continue;
            container.Indexes.AddValue(indice, valori);
            bool impatto = indice.ToNoiseType() == NoiseType.Impact;
            Valuta(analisi, container.Indexes.Values[indice], bands, impatto ? riferimentiImpatto : riferimentiAerei, impatto);
        }
    }

    private static double[] PerBanda(IAnalysisInsulation a, IndexEnum indice, double[] L1, double[] L2, double[] Lb, double[] T, BuildingPartition p) => indice switch
    {
        IndexEnum.R => a.R(L1, L2, Lb, T),
        IndexEnum.RPrime => a.Rprimo(L1, L2, Lb, T, p),
        IndexEnum.RPrime45 => a.Rprimo45(L1, L2, Lb, T, p),
        IndexEnum.RPrimetrs => a.Rprimo_trs(L1, L2, Lb, T, p),
        IndexEnum.Dn => a.Dn(L1, L2, Lb, T),
        IndexEnum.DnT => a.DnT(L1, L2, Lb, T),
        IndexEnum.Dne => a.Dne(L1, L2, Lb, T),
        IndexEnum.D2mn or IndexEnum.Dls2mn or IndexEnum.Dtr2mn2 => a.Dls_2m_n(L1, L2, Lb, T, p),
        IndexEnum.D2mnT or IndexEnum.Dls2mnT or IndexEnum.Dtr2mn => a.Dls_2m_n_T(L1, L2, Lb, T),
        IndexEnum.Ln => a.Ln(L2, Lb, T, p),
        IndexEnum.LPrimen => a.Lprimo_n(L2, Lb, T),
        IndexEnum.LPrimenT => a.Lprimo_nT(L2, Lb, T, p),
        _ => null,
    };

    /// <summary>
    /// The single-number value of the index, its adaptation term C (CI for impact) and Ctr, and the
    /// sum of unfavourable deviations, over the bands where the reference curve is defined.
    /// </summary>
    private static void Valuta(IAnalysisInsulation a, IndexValues indice, double[] bands,
        Dictionary<double, InsulationReferenceValues> riferimenti, bool impatto)
    {
        bool isThird = bands.Length > 5;
        var input = bands.Zip(indice.ValuesPerBand)
            .Where(b => double.IsFinite(b.Second) && riferimenti != null && riferimenti.TryGetValue(b.First, out var r) && (isThird ? r.Third : r.Octave) != 0)
            .ToDictionary(b => b.First, b => b.Second);
        if (input.Count == 0)
            return;
        var curva = a.ReferencePlot(out _, input, riferimenti, isThird, isThird ? 32 : 10, impatto);
        if (!curva.TryGetValue(a.ReferenceFrequency, out var valore))
            return;
        // ISO 717-2 reads an octave curve at 500 Hz less 5 dB.
        if (impatto && !isThird)
            valore -= 5;
        indice.Value = valore;
        indice.TotalUntowardDeviation = curva.Sum(c => Math.Max(0, impatto ? input[c.Key] - c.Value : c.Value - input[c.Key]));
        // CI of ISO 717-2 sums the levels up to 2500 Hz.
        var inputC = impatto ? input.Where(b => b.Key <= 2500).ToDictionary() : input;
        indice.ValueC = valore + a.C1(valore, inputC, riferimenti, isThird, false, false, impatto);
        if (!impatto)
            indice.ValueCtr = valore + a.C2(valore, input, riferimenti, isThird);
    }
}
