namespace MiriLia.NsModules.Db;

/// <summary>Verdict of an index against its limit; the values are those the report writes (1 pass, -1 fail).</summary>
public enum PassFailEnum
{
    NonCompliant = -1,
    WeaklyCompliant = 0,
    Compliant = 1,
}
