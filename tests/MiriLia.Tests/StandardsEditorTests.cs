using MiriLia.NsModules;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.NsIsolation;
using MiriLia.NsUtility;
using Newtonsoft.Json;

namespace MiriLia.Tests;

/// <summary>The standards editor's result is stored in the settings and read back by the unit review.</summary>
public class StandardsEditorTests : IDisposable
{
    private readonly string _oldFile = Configurator.SettingsFile;
    private readonly string _file = Path.Combine(Path.GetTempPath(), "MiriLiaTests", Guid.NewGuid().ToString(), "settings.json");
    private readonly List<StandardIndex> _riferimenti = Configurator.Instance.MainSettings2.RiferimentiNormativiInsulation;
    private readonly List<StandardIndex> _stored = new();

    public StandardsEditorTests()
    {
        Configurator.SettingsFile = _file;
    }

    public void Dispose()
    {
        _stored.ForEach(r => _riferimenti.Remove(r));
        Configurator.SettingsFile = _oldFile;
        Directory.Delete(Path.GetDirectoryName(_file), true);
    }

    private static StandardIndex Dpcm(string reference, double limiteA) => new()
    {
        Reference = reference,
        TerritorialClasses = [new() { Id = "A", Name = "Residenze" }],
        Indexes = [new() { Code = "R'", Type = NoiseType.Airborne, Limits = [new("A", null) { Value = limiteA }] }]
    };

    /// <summary>
    /// DPCM 5/12/1997 asks R'w ≥ 50 dB in residences (class A): a partition with R'w = 52 dB
    /// passes. The user raises the limit to 53 dB (editing the stored standard in place, or
    /// giving a new one with the same reference): after a restart the review fails it.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void NormativaModificataVieneSalvataEUsataDallaVerifica(bool nuova)
    {
        string reference = "DPCM 5/12/1997 " + Guid.NewGuid();
        var riferimento = Dpcm(reference, 50);
        _riferimenti.Add(riferimento);
        _stored.Add(riferimento);

        var modificata = riferimento;
        if (nuova)
            modificata = Dpcm(reference, 53);
        else
            riferimento.Indexes[0].Limits[0].Value = 53;
        _stored.Add(modificata);
        Configurator.Instance.SetRiferimentoNormativoInsulation(modificata);

        // The program's next start reads the settings file.
        var riletto = JsonConvert.DeserializeObject<Configurator>(File.ReadAllText(_file));
        var offerte = riletto.MainSettings2.RiferimentiNormativiInsulation.Where(r => r.Reference == reference).ToList();
        var unita = new Apartment { ClasseEdificio = offerte.Single().TerritorialClasses.Single() };

        // As the unit review looks the limit up.
        var limit = riletto.GetRiferimentoNormativoInsulation(reference)?
            .Indexes?.FirstOrDefault(i => i.EqualsKey(IndexEnum.RPrime))?
            .Limits.FirstOrDefault(l => l.ClassId == unita.ClasseEdificioId);
        var valori = new IndexValues { Id = IndexEnum.RPrime, Value = 52 };
        valori.SetCompliance(limit?.Value);

        Assert.Equal(53, valori.Limit);
        Assert.Equal(PassFailEnum.NonCompliant, valori.Compliance);
    }
}
