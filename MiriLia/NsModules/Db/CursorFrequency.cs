namespace MiriLia.NsModules.Db;

/// <summary>
/// A cursor placed on a spectrum: its id and direction (from <see cref="CursorBase"/>), the band
/// frequency (Hz) it stands at, the index of that band and its name.
/// </summary>
public class CursorFrequency : CursorBase
{
    public CursorFrequency(int id, CursorType type, double positionXD, int index = 0, string name = null, bool selezionato = false)
    {
        Id = id;
        Type = type;
        PositionXD = positionXD;
        Index = index;
        Name = name;
        Selezionato = selezionato;
    }

    /// <summary>Frequency (Hz) of the band the cursor stands at.</summary>
    public double PositionXD { get; set; }
    /// <summary>Index of the band under the cursor (-1 while not known).</summary>
    public int Index { get; set; }
    public bool Selezionato { get; set; }
}
