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

    public IndexEnum Index { get; set; }
    public IndexEnum Id => Index;
    public string FullName { get; set; }
    public string? Subscript { get; set; }
    public string RunName => Index.ToDescription();
}
