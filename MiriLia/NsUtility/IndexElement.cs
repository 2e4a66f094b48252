namespace MiriLia.NsUtility;

/// <summary>An index offered for choice, with the name shown and an optional subscript.</summary>
public class IndexElement
{
    public IndexElement(IndexEnum index, string fullName, string subscript)
    {
        Index = index;
        FullName = fullName;
        Subscript = subscript;
    }

    /// <summary>An index a standard names by its code (Key: null when the code names none, then the first index).</summary>
    public IndexElement(IndexEnum? index, string fullName, string subscript) : this(index.GetValueOrDefault(), fullName, subscript)
    {
    }

    public IndexEnum Index { get; set; }
    public IndexEnum Id => Index;
    public string FullName { get; set; }
    public string? Subscript { get; set; }
    public string RunName => Index.ToDescription();
    /// <summary>Whether the index is also given in octave bands, and whether it is shown so.</summary>
    public bool CanHasOctaveValue => Index.ToClassKey() is IndexEnum.RPrime or IndexEnum.Dls2mn or IndexEnum.Dls2mnT
        or IndexEnum.DnT or IndexEnum.LPrimen or IndexEnum.LPrimenT;
    public bool Octave { get; set; }
    public string Name => Octave ? RunName + " (1/1 oct)" : RunName;
}
