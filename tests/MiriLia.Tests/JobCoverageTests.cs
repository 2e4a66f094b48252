using MiriLia.NsModules;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Licenze;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation;
using MiriLia.NsUtility;

namespace MiriLia.Tests;

/// <summary>The jobs that had no test of their own: the logic each rests on, reached as its view model reaches it.</summary>
[Collection("TimeSerie.DatabaseFolder")]
public class JobCoverageTests
{
    static readonly DateTime T0 = new(2026, 1, 1, 10, 0, 0);

    /// <summary>The insulation program runs while its own module (Sis) is granted and not expired, whatever the environment module says.</summary>
    [Theory]
    [InlineData(true, "2027-01-01", true)]
    [InlineData(true, "2026-12-13", false)]
    [InlineData(false, "0001-01-01", false)]
    public void InsulationModuleHoldsUntilItsOwnExpiry(bool sis, string scadenza, bool atteso)
    {
        var licenza = new NsLicense();
        licenza.License.EnabledModules.Ens = true;
        licenza.License.EnabledModules.Sis = sis;
        licenza.License.EnabledModules.Ns3Expiration = DateTime.Parse(scadenza);

        Assert.Equal(atteso, licenza.SisAttivo(new DateTime(2026, 12, 13)));
    }

    /// <summary>A slot picked in the tree is found under its own unit only; a partition with empty slots is greyed.</summary>
    [Fact]
    public void TreeFindsTheSelectedSlotInItsUnit()
    {
        var parete = PositionMeasurementsTests.Parete();
        var slot = parete.Posizioni[0].Misure[1];
        var tree = new BuildingTree(new Building { Apartments = [parete.R1.Parent, new Apartment { Name = "A2" }] });

        Assert.Same(slot, tree.Apartments[0].GetTreeElement(slot));
        Assert.Null(tree.Apartments[1].GetTreeElement(slot));
        Assert.False(parete.IsComplete);
    }

    /// <summary>A mask drawn from before the measurement's first sample is stored from that sample on (IsolationPlotVM.AddMask).</summary>
    [Fact]
    public void MaskIsCutToTheFirstSample()
    {
        var maschera = new IntervalloDateTime(T0.AddSeconds(-5), T0.AddSeconds(3)).Normalize(T0);
        var primaDellaMisura = new IntervalloDateTime(T0.AddSeconds(-5), T0.AddSeconds(-2)).Normalize(T0);

        Assert.Equal((T0, T0.AddSeconds(3)), (maschera.Start, maschera.End));
        Assert.Equal((T0, T0), (primaDellaMisura.Start, primaDellaMisura.End));
    }

    /// <summary>The level range typed for the reverberation plot is taken when it runs upward inside the limits, else the old one stays.</summary>
    [Theory]
    [InlineData(20, 80, 20, 80)]
    [InlineData(90, 80, 0, 100)]
    public void ReverberationLevelRangeTypedInsideTheLimits(double inizio, double fine, double attesoInizio, double attesoFine)
    {
        var assi = new AxisSettings();
        assi.ReverberationSettings.AmpiezzadB = new Intervallo<double> { Start = 0, End = 100 };

        assi.ReverberationSettings.OnAmpiezzadbChanged(new Intervallo<double> { Start = inizio, End = fine }, new Intervallo<double> { Start = 0, End = 120 });

        Assert.Equal((attesoInizio, attesoFine), (assi.ReverberationSettings.AmpiezzadB.Start, assi.ReverberationSettings.AmpiezzadB.End));
    }

    /// <summary>The relative level range runs downward from 0 to min − max (AxisSettingsVM); one typed inside it is taken.</summary>
    [Fact]
    public void ReverberationRelativeLevelRangeTypedInsideTheLimits()
    {
        var assi = new AxisSettings();

        assi.ReverberationSettings.OnAmpiezzadbRelativaChanged(new Intervallo<double> { Start = 0, End = -40 }, new Intervallo<double> { Start = 0, End = -60 });

        Assert.Equal((0d, -40d), (assi.ReverberationSettings.AmpiezzadBRelativa.Start, assi.ReverberationSettings.AmpiezzadBRelativa.End));
    }

    /// <summary>
    /// A percentile typed in the table is read from the sorted samples (PercentiliGridVM):
    /// L95 of the 19 levels 41 … 59 dB is the ascending sample of rank trunc((19 + 1)(100 − 95)/100) = 1, 41 dB.
    /// </summary>
    [Fact]
    public void PercentileTypedInTheTableIsReadFromTheSortedSamples()
    {
        Analisi.LoadModules();
        var livelli = Enumerable.Range(41, 19).Select(l => (double)l).Reverse().ToArray();
        var serie = new TimeHistory
        {
            Period = 1000,
            Timestamps = livelli.Select((_, i) => T0.AddSeconds(i + 1)).ToArray(),
            Values = livelli.Select(l => new[] { l }).ToArray()
        };

        var ordinati = TimeHistory.SortTimeHistories2([serie]);

        Assert.Equal(41, Analisi.SingoloPercentile(1m, null, 95m, ordinati));
    }

    /// <summary>
    /// A spectral measurement opened alone
    /// shows its first record band by band, read by the measure's own id as IsolationMainVM.SpettroMisura reads it,
    /// also when another session of the project has the same measure ids (it read nothing: the series are kept
    /// under the document, and the measure's id was its bare measure id).
    /// </summary>
    [Fact]
    public void MeasurementOpenedAloneShowsItsFirstSpectrum()
    {
        TimeSerie.DatabaseFolder = Path.Combine(Path.GetTempPath(), "MiriLiaTests", Guid.NewGuid().ToString());
        var nsc = new NoiseStudioConnection(null);
        var prima = Assert.Single(nsc.LocalParsing("CloudData/ws-rumore/sess-001.dl5"));
        var seconda = Assert.Single(nsc.LocalParsing("CloudData/ws-rumore/sess-001.dl5"));
        seconda.octaveMeasures.values[0].data["LEQ_Z_1000"] = [70, 65, 60];
        TimeSerie.LoadDl5("progetto-1", prima.name, prima);
        var omd = Assert.Single(TimeSerie.LoadDl5("progetto-1", seconda.name, seconda).Misure.OfType<OctaveMeasureDoc>());

        var th = new TimeSerieService().GetTimeHistoryByDocId(omd.Id, omd.measureId, omd.period, true);

        // The second session's first octave record, 125, 250 and 500 Hz.
        Assert.Equal([125.0, 250, 500], omd.bands);
        Assert.Equal([70.0, 65, 60], th.Values[0]);
    }

    /// <summary>The equipment's reverberation is read at a position of its own (AnalisiEquipmentVM.PosizioneFittizia) that takes the decays of its reverberation and background slot, not the averaged spectra.</summary>
    [Fact]
    public void EquipmentReverberationTakesTheDecaysOfItsSlot()
    {
        var impianto = new BuildingEquipment(new Room(true) { Name = "Bagno" }) { Name = "WC" };
        impianto.Misure[2].AddMeasure(new OctaveMeasureDoc { Id = "T2", spectreType = "TH", bands = [500, 1000] });
        impianto.Misure[2].AddMeasure(new OctaveMeasureDoc { Id = "B2", spectreType = "AVG", bands = [500, 1000] });

        var posizione = new SourcePosition(impianto);

        Assert.Equal(["T2"], posizione.Misure.Single(m => m.MeasureType == MeasureType.Reverbation).Misure.Select(m => m.Id));
    }
}
