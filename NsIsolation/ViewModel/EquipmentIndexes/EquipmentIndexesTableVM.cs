/*
 * Two view models show an equipment's analysis. InitTable on the table view model refills six
 * three-row tables of maximum levels (A and C weighted; slow, fast and equivalent) from the
 * equipment's Indexes, then has its spectral view model rebuild the per-band spectrum. The
 * spectral view model fills Spectre and redraws the plot only if one has been set. Both read the
 * Indexes as they are at call time, so InitTable must run again whenever those values change, and
 * ScottPlott must be set before InitSpectre for the spectrum to be drawn.
 */
using System.Linq;
using MiriLia.NsModules;
using MiriLia.NsModules.NsIsolation;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.ViewModel;
using MiriLia.NsModules.NsIsolation.ViewModel.Levels;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using Telerik.Windows.Data;

namespace MiriLia.NsIsolation.ViewModel.EquipmentIndexes
{
    /// <summary>
    /// The tables of UNI EN ISO 16032 Prospetto 1 of an equipment (each level as measured, nT and n)
    /// and its spectrum for the chosen integration and correction.
    /// </summary>
    public class EquipmentIndexesTableVM : ViewModelBase
    {
        /// <summary>
        /// The spectral view model shares the same analysis, so the tables and the spectrum always
        /// describe the same equipment.
        /// </summary>
        public EquipmentIndexesTableVM(AnalisiEquipmentVM analisi)
        {
            Analisi = analisi;
            Spectral = new EquipmentIndexesSpectralVM(analisi);
        }

        public AnalisiEquipmentVM Analisi { get; }
        public EquipmentIndexesSpectralVM Spectral { get; }
        /// <summary>
        /// Each table stays empty until InitTable runs. After that it holds three rows in order:
        /// the level as measured, its nT form and its n form.
        /// </summary>
        public RadObservableCollection<Prospetto1Index> Prospetto1LAS { get; } = new RadObservableCollection<Prospetto1Index>();
        public RadObservableCollection<Prospetto1Index> Prospetto1LAF { get; } = new RadObservableCollection<Prospetto1Index>();
        public RadObservableCollection<Prospetto1Index> Prospetto1LAeq { get; } = new RadObservableCollection<Prospetto1Index>();
        public RadObservableCollection<Prospetto1Index> Prospetto1LCS { get; } = new RadObservableCollection<Prospetto1Index>();
        public RadObservableCollection<Prospetto1Index> Prospetto1LCF { get; } = new RadObservableCollection<Prospetto1Index>();
        public RadObservableCollection<Prospetto1Index> Prospetto1LCeq { get; } = new RadObservableCollection<Prospetto1Index>();

        /// <summary>Fills the six tables and the spectrum from the equipment's computed indexes.</summary>
        public void InitTable()
        {
            var i = Analisi.Equipment.Indexes;
            Riempi(Prospetto1LAS, "LAS<sub>max</sub>", i.LASmax, i.LASmax_nT, i.LASmax_n);
            Riempi(Prospetto1LAF, "LAF<sub>max</sub>", i.LAFmax, i.LAFmax_nT, i.LAFmax_n);
            Riempi(Prospetto1LAeq, "LA<sub>eq</sub>", i.LAeqmax, i.LAeqmax_nT, i.LAeqmax_n);
            Riempi(Prospetto1LCS, "LCS<sub>max</sub>", i.LCSmax, i.LCSmax_nT, i.LCSmax_n);
            Riempi(Prospetto1LCF, "LCF<sub>max</sub>", i.LCFmax, i.LCFmax_nT, i.LCFmax_n);
            Riempi(Prospetto1LCeq, "LC<sub>eq</sub>", i.LCeqmax, i.LCeqmax_nT, i.LCeqmax_n);
            Spectral.InitSpectre();
        }

        /// <summary>
        /// Derives the nT and n symbols by inserting the suffix before the closing subscript tag,
        /// so LASmax becomes LASmax,nT and LASmax,n. The notes a), b) and c) are appended as
        /// superscripts.
        /// </summary>
        private static void Riempi(RadObservableCollection<Prospetto1Index> tabella, string simbolo, double valore, double valoreNT, double valoreN)
        {
            // Clearing first keeps each table at exactly three rows when InitTable is called
            // again.
            tabella.Clear();
            tabella.Add(new Prospetto1Index(simbolo + "<sup>a)</sup>", valore));
            tabella.Add(new Prospetto1Index(simbolo.Replace("</sub>", ",nT</sub>") + "<sup>b)</sup>", valoreNT));
            tabella.Add(new Prospetto1Index(simbolo.Replace("</sub>", ",n</sub>") + "<sup>c)</sup>", valoreN));
        }
    }

    /// <summary>The spectrum of an equipment for the chosen integration and correction, per band, and its plot.</summary>
    public class EquipmentIndexesSpectralVM : SpectralVMBase
    {
        public EquipmentIndexesSpectralVM(AnalisiEquipmentVM analisi) : base(analisi.MainVM)
        {
            Analisi = analisi;
        }

        public AnalisiEquipmentVM Analisi { get; }
        /// <summary>The plot of the spectrum, set by the pane that shows it.</summary>
        public IPlotterSpectralIndex ScottPlott { get; set; }
        public RadObservableCollection<BandValue> Spectre { get; } = new RadObservableCollection<BandValue>();
        /// <summary>
        /// Read on every access, so it follows the equipment's current indexes.
        /// </summary>
        public string SpectreLabel => Analisi.Equipment.Indexes.SpectreLabel;

        public void InitSpectre()
        {
            // Bands and values are paired by position. The loop reads values[b] for each band, so
            // values must be at least as long as bands.
            var bands = Analisi.Equipment.GetBands().ToArray();
            var values = Analisi.Equipment.Indexes.GetSpectreValues(bands);
            Spectre.Clear();
            for (int b = 0; b < bands.Length; b++)
                Spectre.Add(new BandValue { Band = bands[b], Value = values[b] });
            // While no pane has set ScottPlott, only the table is filled. The spectrum is passed
            // as a single Index series, labelled with SpectreLabel and with no cursors.
            ScottPlott?.DrawSpectrals(new[] { new SpectreValue(LevelsPlotEnum.Index, bands, values, SpectreLabel, null) }, null);
        }
    }
}
