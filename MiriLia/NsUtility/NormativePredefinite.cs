namespace MiriLia.NsUtility;

/// <summary>
/// The building standards the settings start with, which the building wizard offers and the analyses,
/// the unit review and the reports look up by name: measurement (UNI EN ISO 16283-1/-2/-3, in third-octave
/// bands and in octave bands), rating
/// (UNI EN ISO 717-1/-2), service equipment (UNI EN ISO 16032, UNI EN ISO 10052) and the reference
/// standard DPCM 5/12/1997 with its limits per building category (Tabella B), read-only.
/// </summary>
public static class NormativePredefinite
{
    private static readonly IndexEnum[] IndiciIsolamento =
        [IndexEnum.RPrime, IndexEnum.DnT, IndexEnum.Dn, IndexEnum.D2mnT, IndexEnum.D2mn, IndexEnum.LPrimen, IndexEnum.LPrimenT];

    private static readonly double[] Terzi = [100, 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150];

    public static List<NormativaBuilding> Building() =>
    [
        Isolamento("UNI EN ISO 16283", NormativaBuildingType.Misurazione),
        Ottave(Isolamento("UNI EN ISO 16283 (octave bands)", NormativaBuildingType.Misurazione)),
        Isolamento("UNI EN ISO 717", NormativaBuildingType.Valutazione),
        Impianti("UNI EN ISO 16032"),
        Impianti("UNI EN ISO 10052"),
    ];

    /// <summary>Third-octave bands 100-3150 Hz (50-80 and 4000-5000 Hz extended), A0 = 10 m², T0 = 0.5 s, rated at 500 Hz; background 10 and 6 dB below the receiving level.</summary>
    private static NormativaBuilding Isolamento(string name, NormativaBuildingType type) => new()
    {
        Name = name,
        Type = type,
        Spectre = [SpectreType.Third_Octave],
        LowFrequencies = [50, 63, 80],
        MediumFrequencies = Terzi,
        HighFrequencies = [4000, 5000],
        FirstFrequency = 100,
        LastFrequency = 3150,
        A0D = 10,
        A0L = 10,
        T0D = 0.5,
        ReferenceFrequency = 500,
        SogliaDifferenza1 = 10,
        SogliaDifferenza2 = 6,
        SogliaDifferenzaMin = 6,
        Indexes = IndiciIsolamento.Select(i => new IndexDescription(i)).ToList(),
    };

    /// <summary>The same standard for measurements in octave bands: 125-2000 Hz (63 and 4000 Hz extended).</summary>
    private static NormativaBuilding Ottave(NormativaBuilding n)
    {
        (n.Spectre, n.LowFrequencies, n.MediumFrequencies, n.HighFrequencies) = ([SpectreType.Octave], [63], [125, 250, 500, 1000, 2000], [4000]);
        (n.FirstFrequency, n.LastFrequency) = (125, 2000);
        return n;
    }

    /// <summary>Octave bands 63-4000 Hz (31.5 and 8000 Hz extended), T0 = 0.5 s; the maximum and equivalent A-weighted levels.</summary>
    private static NormativaBuilding Impianti(string name) => new()
    {
        Name = name,
        Type = NormativaBuildingType.Impianto,
        Spectre = [SpectreType.Octave, SpectreType.Third_Octave],
        LowFrequencies = [31.5],
        MediumFrequencies = [63, 125, 250, 500, 1000, 2000, 4000],
        HighFrequencies = [8000],
        FirstFrequency = 63,
        LastFrequency = 4000,
        T0D = 0.5,
        Indexes = [new IndexDescription(IndexEnum.RasMax), new IndexDescription(IndexEnum.Raeq)],
    };

    public static List<StandardIndex> Riferimenti()
    {
        var classi = new ClasseTerritoriale[]
        {
            new() { Id = "A", Name = "Residenze" }, new() { Id = "B", Name = "Uffici" }, new() { Id = "C", Name = "Alberghi" },
            new() { Id = "D", Name = "Ospedali e case di cura" }, new() { Id = "E", Name = "Scuole" },
            new() { Id = "F", Name = "Attività ricreative o di culto" }, new() { Id = "G", Name = "Attività commerciali" },
        };
        // per index, its limit for the classes A to G
        StandardIndexValue Indice(IndexEnum index, params double[] limiti) => new()
        {
            Code = index.ToDescription(),
            Type = index.ToNoiseType(),
            Limits = classi.Select((c, i) => new LimitForClass(c.Id, c) { Value = limiti[i] }).ToList(),
        };
        return
        [
            new StandardIndex
            {
                Reference = "DPCM 5/12/1997",
                IsReadOnly = true,
                TerritorialClasses = classi.ToList(),
                Indexes =
                [
                    Indice(IndexEnum.RPrime, 50, 50, 50, 55, 50, 50, 50),
                    Indice(IndexEnum.D2mnT, 40, 42, 40, 45, 48, 42, 42),
                    Indice(IndexEnum.LPrimen, 63, 55, 63, 58, 58, 55, 55),
                    Indice(IndexEnum.RasMax, 35, 35, 35, 35, 35, 35, 35),
                    Indice(IndexEnum.Raeq, 35, 35, 35, 25, 25, 35, 35),
                ],
            },
        ];
    }

    /// <summary>
    /// The plainest environmental standards: the Lden slots (day 06-20, evening 20-22, night 22-06, with 0, 5 and
    /// 10 dB; first, as the Lden takes the first standard when the project names none) and the reference times of
    /// the LAeq,TR (day 06-22, night 22-06).
    /// </summary>
    public static List<NsModules.Normativa> Ambientali()
    {
        FasciaOraria Fascia(string name, int start, int end, double ldenModifier = 0) =>
            new() { Name = name, Start = DateTime.MinValue.AddHours(start), End = DateTime.MinValue.AddHours(end), LdenModifier = ldenModifier };
        return
        [
            new() { Name = "Lden", FasceOrarie = [Fascia("Day", 6, 20), Fascia("Evening", 20, 22, 5), Fascia("Night", 22, 6, 10)] },
            new() { Name = "Day/night", FasceOrarie = [Fascia("Day", 6, 22), Fascia("Night", 22, 6)] },
        ];
    }
}
