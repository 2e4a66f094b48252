namespace MiriLia.NsUtility;

/// <summary>
/// A reference standard for building acoustics: its building classes and the indexes it rates,
/// each with a limit per class.
/// </summary>
public class StandardIndex
{
    public string Reference { get; set; }
    public bool IsReadOnly { get; set; }
    public List<ClasseTerritoriale> TerritorialClasses { get; set; } = new();
    public List<StandardIndexValue> Indexes { get; set; } = new();
}
