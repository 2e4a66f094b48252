using MiriLia.NsModules;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.NsIsolation;
using MiriLia.NsUtility;
using Newtonsoft.Json;

namespace MiriLia.Tests;

/// <summary>The standards the settings start with, as the program saves and reads them back.</summary>
public class DefaultStandardsTests
{
    /// <summary>
    /// DPCM 5/12/1997, Tabella B: a facade needs D2m,nT,w ≥ 48 dB in schools (E), so 46 dB fails.
    /// </summary>
    [Fact]
    public void NormeInizialiSalvateERiletteUnaVoltaSolaGiudicanoLaFacciata()
    {
        // As Configurator.Save writes the settings and the next start reads them.
        var riletto = JsonConvert.DeserializeObject<Configurator>(JsonConvert.SerializeObject(new Configurator(), Formatting.Indented));

        Assert.Single(riletto.MainSettings2.NormativeBuilding, n => n.Name == "UNI EN ISO 16283");
        var dpcm = Assert.Single(riletto.MainSettings2.RiferimentiNormativiInsulation, r => r.Reference == "DPCM 5/12/1997");
        var unita = new Apartment { ClasseEdificio = dpcm.TerritorialClasses.Single(c => c.Id == "E") };
        // As the unit review looks the limit up.
        var limit = riletto.GetRiferimentoNormativoInsulation("DPCM 5/12/1997")
            .Indexes.FirstOrDefault(i => i.EqualsKey(IndexEnum.D2mnT))?
            .Limits.FirstOrDefault(l => l.ClassId == unita.ClasseEdificioId);
        var valori = new IndexValues { Id = IndexEnum.D2mnT, Value = 46 };
        valori.SetCompliance(limit?.Value);

        Assert.Equal(PassFailEnum.NonCompliant, valori.Compliance);
    }

    /// <summary>
    /// The report tree gives the measurement standard the limits of the reference standard: R'w
    /// ≥ 55 dB in hospitals (D) by DPCM 5/12/1997, while DnT, which the DPCM does not rate, is
    /// still computed, with no limit.
    /// </summary>
    [Fact]
    public void NormaDiMisuraPrendeILimitiSenzaPerdereIndici()
    {
        var configurator = new Configurator();
        var misura = configurator.GetNormativaBuilding("UNI EN ISO 16283");

        misura = misura.InitLimits(configurator.GetRiferimentoNormativoInsulation("DPCM 5/12/1997"));

        Assert.Equal(55, misura.Indexes.Single(i => i.EqualsKey(IndexEnum.RPrime)).Limits.Single(l => l.ClassId == "D").Value);
        Assert.Empty(misura.Indexes.Single(i => i.EqualsKey(IndexEnum.DnT)).Limits);
        Assert.Contains(misura.Indexes, i => i.EqualsKey(IndexEnum.RasMax));
    }

    /// <summary>
    /// The levels table starts at the index of the standard's first frequency among the measurement's
    /// bands (LevelsTableVM.InitTimeHistory): every spectrum a default standard declares must hold it,
    /// or an octave measurement's columns are filled from its lowest bands.
    /// </summary>
    [Fact]
    public void Each_spectrum_a_default_standard_declares_holds_its_first_and_last_band()
    {
        foreach (var normativa in NormativePredefinite.Building())
            foreach (var spettro in normativa.Spectre)
            {
                var bande = FrequencyBand.GetBands2(-1, -1, spettro == SpectreType.Third_Octave);
                Assert.Contains(normativa.FirstFrequency, bande);
                Assert.Contains(normativa.LastFrequency, bande);
            }
        Assert.Contains(NormativePredefinite.Building(), n => n.Spectre.Contains(SpectreType.Octave) && n.Type == NormativaBuildingType.Misurazione);
    }
}
