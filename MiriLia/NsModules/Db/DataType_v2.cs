namespace MiriLia.NsModules.Db;

/// <summary>How many series a statistical result holds (its value is the count).</summary>
public enum DataType_v2
{
    SINGOLO = 1,
}
