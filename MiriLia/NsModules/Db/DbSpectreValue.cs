namespace MiriLia.NsModules.Db;

/// <summary>The decays per band of a reverberation measurement, as the project keeps them.</summary>
public class DbSpectreValue
{
    public DbSpectreValue()
    {
    }

    public DbSpectreValue(string misuraId, List<Decadimento> decadimenti)
    {
        MisuraId = misuraId;
        Decadimenti = decadimenti;
    }

    public string MisuraId { get; set; }
    public List<Decadimento> Decadimenti { get; set; } = new();
}
