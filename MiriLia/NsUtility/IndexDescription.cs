using Newtonsoft.Json;

namespace MiriLia.NsUtility;

/// <summary>
/// An index of a standard: its symbol (Code), the kind of noise it rates and its limit for each
/// building class.
/// </summary>
public class IndexDescription
{
    public IndexDescription()
    {
    }

    public IndexDescription(IndexEnum key)
    {
        Code = key.ToDescription();
        Type = key.ToNoiseType();
    }

    public string Code { get; set; }
    public string Description { get; set; }
    public NoiseType Type { get; set; }
    public List<LimitForClass> Limits { get; set; } = new();

    /// <summary>The index named by Code.</summary>
    [JsonIgnore]
    public IndexEnum? Key => IndexEnumExtension.FromDescription(Code);

    public bool EqualsKey(IndexEnum? key) => key != null && Key == key;

    /// <summary>Compares the code with another symbol, ignoring case and blanks.</summary>
    public bool EqualsCodeRaw(string code) =>
        string.Equals(Code?.Replace(" ", ""), code?.Replace(" ", ""), StringComparison.OrdinalIgnoreCase);
}

/// <summary>An index as a reference standard lists it.</summary>
public class StandardIndexValue : IndexDescription
{
}
