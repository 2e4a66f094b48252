using System;

namespace MiriLia.NsModules.Db;

/// <summary>
/// A cursor placed on a plot: its id and direction (from <see cref="CursorBase"/>), the time it
/// stands at, its name and how it moves.
/// </summary>
public class Cursor : CursorBase
{
    public Cursor()
    {
    }

    public Cursor(int id, CursorType type, DateTime? position, int index = 0, string name = null, bool soloValoriValidi = false, bool selezionato = false, bool isFft = false)
    {
        Id = id;
        Type = type;
        Position = position;
        Index = index;
        Name = name;
        SoloValoriValidi = soloValoriValidi;
        Selezionato = selezionato;
        IsFft = isFft;
    }

    /// <summary>Time the cursor stands at; null when it has not been placed.</summary>
    public DateTime? Position { get; set; }
    /// <summary>Index of the sample under the cursor.</summary>
    public int Index { get; set; }
    public string Name { get; set; }
    /// <summary>True when the cursor stays on values inside the valid range.</summary>
    public bool SoloValoriValidi { get; set; }
    public bool Selezionato { get; set; }
    /// <summary>True on an FFT spectrum (linear frequency axis), false on bands (log axis).</summary>
    public bool IsFft { get; set; }
}
