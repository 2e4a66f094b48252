using MiriLia.NsModules.Interfaces;

namespace MiriLia.NsUtility;

/// <summary>
/// A daily time slot of a standard (day, evening, night...), with the Lden penalty of its levels.
/// </summary>
public class FasciaOraria : TimeSlot
{
    /// <summary>dB added to the slot's level in the Lden (e.g. 5 evening, 10 night).</summary>
    public double LdenModifier { get; set; }
    public string LdenModifierLabel { get; set; }
    /// <summary>Days of the week the slot opens on.</summary>
    public WeekDays WeekDays { get; set; } = WeekDays.All;
    /// <summary>The slot's legal limit for each territorial class of its standard.</summary>
    public List<LimiteDiLegge> LimitiDiLegge { get; set; } = new();

    /// <summary>10·lg(T_R / 1 s) of the slot's reference time T_R, taken off the events' energy sum in its LAeq,TR (16 h: 47.6 dB).</summary>
    public double LaeqTrConstant => 10 * Math.Log10(TimeSpan.FromTicks(Durata).TotalSeconds);

    /// <summary>True for the day reference period (DM 16/3/1998): the slot that holds midday.</summary>
    public bool Diurna => (TimeSpan.FromHours(12) - Start.TimeOfDay + TimeSpan.FromDays(1)).Ticks % TimeSpan.TicksPerDay < Durata;

    /// <summary>End of the slot that opens on the given day.</summary>
    public DateTime DayEnd(DateTime giorno) => giorno.Date + Start.TimeOfDay + TimeSpan.FromTicks(Durata);

    /// <summary>The slot whose daily window holds the instant (null when none does).</summary>
    public static FasciaOraria GetFasciaOraria(DateTime istante, List<FasciaOraria> fasce) =>
        fasce?.FirstOrDefault(f => f.Maschera(new IntervalloDateTime(istante, istante.AddTicks(1))).Count > 0);

    /// <summary>The parts of the interval inside the slot, one per day the slot opens in.</summary>
    public List<IntervalliPerFasciaEGiorno> Maschera(IntervalloDateTime intervallo)
    {
        var ret = new List<IntervalliPerFasciaEGiorno>();
        for (var giorno = intervallo.Start.Date.AddDays(-1); giorno <= intervallo.End.Date; giorno = giorno.AddDays(1))
        {
            if (!WeekDays.HasFlag((WeekDays)(1 << (int)giorno.DayOfWeek)))
                continue;
            var start = giorno + Start.TimeOfDay;
            var end = start + TimeSpan.FromTicks(Durata);
            if (intervallo.Start > start) start = intervallo.Start;
            if (intervallo.End < end) end = intervallo.End;
            if (end > start)
                ret.Add(new IntervalliPerFasciaEGiorno { Intervallo = new IntervalloDateTime(start, end) { Id = intervallo.Id } });
        }
        return ret;
    }
}

[Flags]
public enum WeekDays
{
    Sunday = 1,
    Monday = 2,
    Tuesday = 4,
    Wednesday = 8,
    Thursday = 16,
    Friday = 32,
    Saturday = 64,
    All = 127,
}

/// <summary>The part of an interval inside a time slot on one day (the day the slot opens).</summary>
public class IntervalliPerFasciaEGiorno
{
    public IntervalloDateTime Intervallo { get; set; }
}
