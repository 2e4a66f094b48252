using MiriLia.NsModules.Legacy;

namespace MiriLia.NsModules.Model;

/// <summary>The LAeq,TR of a source on one day, per time slot name.</summary>
public class NsLaeqTRPerSorgenteGiorno
{
    public Dictionary<string, NsLaeqTRPerSorgenteGiornoFascia> FasciaOrariaName { get; set; } = [];

    public LegacyNsLaeqTRPerSorgenteGiorno GetReport() => new()
    {
        FasciaOrariaName = FasciaOrariaName.ToDictionary(p => p.Key, p => p.Value.GetReport())
    };

    public static NsLaeqTRPerSorgenteGiorno FromLegacy(LegacyNsLaeqTRPerSorgenteGiorno ly) => new()
    {
        FasciaOrariaName = ly.FasciaOrariaName.ToDictionary(p => p.Key, p => NsLaeqTRPerSorgenteGiornoFascia.FromLegacy(p.Value))
    };
}

/// <summary>A source's events in one time slot of a day: how many, their LAeq,TR and their samples.</summary>
public class NsLaeqTRPerSorgenteGiornoFascia
{
    public int Ripetizioni { get; set; }
    public double LaeqSEL { get; set; }
    public int NumCampioni { get; set; }

    public LegacyNsLaeqTRPerSorgenteGiornoFascia GetReport() => new() { Ripetizioni = Ripetizioni, LaeqSEL = LaeqSEL, NumCampioni = NumCampioni };

    public static NsLaeqTRPerSorgenteGiornoFascia FromLegacy(LegacyNsLaeqTRPerSorgenteGiornoFascia ly) =>
        new() { Ripetizioni = ly.Ripetizioni, LaeqSEL = ly.LaeqSEL, NumCampioni = ly.NumCampioni };
}
