namespace MiriLia.NsModules.NsIsolation;

/// <summary>Keys of the strings the isolation panes show.</summary>
public static class KeysIsolation
{
    public const string IndexesRowReferenceHeader = "IndexesRowReferenceHeader";
    public const string IndexesRowShiftedReferenceHeader = "IndexesRowShiftedReferenceHeader";
    public const string IndexesRowDevianceHeader = "IndexesRowDevianceHeader";
}
