/*
 * Checks the environment shell: whether the licence's environment module holds at a given instant,
 * and that a project built from a parsed local session is stored and read back with a child
 * project made from it. The collection attribute keeps these tests from running in parallel with
 * others in that collection, and one cloud fixture serves the whole class.
 */
using MiriLia.NsModules;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Licenze;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>The environment program's shell: licence check and a new project stored.</summary>
[Collection("TimeSerie.DatabaseFolder")]
public class EnvironmentShellTests : IClassFixture<CloudServiceFixture>
{
    private readonly CloudServiceFixture _cloud;

    public EnvironmentShellTests(CloudServiceFixture cloud) => _cloud = cloud;

    /// <summary>
    /// The third case shows that expiry is exclusive: at the very instant of expiry the module no
    /// longer holds.
    /// </summary>
    [Theory]
    [InlineData(true, "0001-01-01", "2026-12-13", true)]   // granted, no expiry
    [InlineData(true, "2027-01-01", "2026-12-13", true)]   // granted, not yet expired
    [InlineData(true, "2026-12-13", "2026-12-13", false)]  // expires at that instant
    [InlineData(false, "0001-01-01", "2026-12-13", false)] // not granted
    public void EnvironmentModuleHoldsUntilItsExpiry(bool ens, string expiration, string now, bool expected)
    {
        var licence = new NsLicense();
        licence.License.EnabledModules.Ens = ens;
        licence.License.EnabledModules.EnsExpiration = DateTime.Parse(expiration);
        Assert.Equal(expected, licence.EnsAttivo(DateTime.Parse(now)));
    }

    [Fact]
    public void NewProjectFromALocalSessionAndOneMadeFromItAreStored()
    {
        var dl5 = new NoiseStudioConnection(_cloud.NewUser()).LocalParsing("CloudData/ws-rumore/sess-001.dl5").Single();
        var nuovo = TimeSerie.CreaProgetto(new Project { Name = "Facciata", Module = Modules.NS3 }, [dl5]);
        // The child gets no documents of its own, yet the last assertion expects it to read back
        // its parent's.
        var figlio = TimeSerie.CreaProgetto(new Project { Name = "Facciata bis", Module = Modules.NS3, ParentProject = nuovo.Id }, []);

        // Reloading makes the assertions check what was stored, not the objects just returned.
        var progetti = TimeSerie.LoadProjects(Modules.NS3);
        var letto = progetti.Single(p => p.Id == nuovo.Id);
        Assert.Equal("Facciata nord", Assert.Single(letto.Documenti).Name);
        Assert.Contains(letto.Documenti[0].Misure, m => m.measureId == "LAEQ_A_1000");
        Assert.Equal(letto.Documents, progetti.Single(p => p.Id == figlio.Id).Documents);
    }
}
