using System;
using System.Collections.Generic;
using System.Linq;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// View model of the spectral histogram: the band levels of the measurement at the cursor
    /// time (BarValues) and the program that shows it.
    /// </summary>
    public partial class SpectralHistogramVM : SpectralVMBase
    {
        private List<double> _barValues = new List<double>();

        public SpectralHistogramVM(MainWindowViewModel mainVM, ModulesEnum module) : base(mainVM)
        {
            Module = module;
        }

        public ModulesEnum Module { get; set; }

        /// <summary>Level of each band, in the order of <see cref="SpectralVMBase.Bands"/>.</summary>
        public List<double> BarValues { get => _barValues; set { _barValues = value ?? new List<double>(); OnPropertyChanged(nameof(BarValues)); } }

        /// <summary>The lowest and highest spectrum of the measurement shown over the bars, by kind.</summary>
        public Dictionary<SpettriMediEnum, List<double>> SpettriMedi { get; } = new Dictionary<SpettriMediEnum, List<double>>();

        /// <summary>The A, C and Z global levels of each spectrum shown (the first one in full, the others as lines).</summary>
        public Dictionary<SpettriMediEnum, GlobaliPonderati> Globali { get; } = new Dictionary<SpettriMediEnum, GlobaliPonderati>();

        /// <summary>True while the bars are vertical.</summary>
        public bool Vertical { get; set; } = true;

        /// <summary>Size (px) of the plot of the global levels.</summary>
        public double GlobaliHeight { get; set; }

        public double GlobaliWidth { get; set; }

        public double[] GlobalTickPositions { get; set; } = Array.Empty<double>();

        /// <summary>
        /// Works the A, C and Z global levels of spectrum spettro (the bars when it is not shown),
        /// taking the measurement's own weighting off its bands (log10 of them on the logarithmic
        /// scale); returns their names.
        /// </summary>
        public string[] InitGlobali(UnitàDiMisura um, ScalaGrafica scala, SpettriMediEnum spettro)
        {
            var livelli = SpettriMedi.TryGetValue(spettro, out var medio) ? medio : BarValues;
            var bande = Bands.Take(livelli.Count).ToList();
            var globali = Db.SpettriMedi.CalcolaGlobali(livelli.Take(bande.Count).ToList(), bande, Ponderazione.Standard(),
                new Dictionary<string, bool> { { "A", true }, { "C", true }, { "Z", true } }, new Dictionary<double, double>(),
                MeasureDoc?.ponderation, um, scala, um == UnitàDiMisura.dB);
            if (scala == ScalaGrafica.Logaritmica)
            {
                foreach (var k in globali.Valori.Keys.ToList())
                    globali.Valori[k] = Math.Log10(globali.Valori[k]);
            }
            globali.FullView = !Globali.Any(g => g.Key != spettro && g.Value.FullView);
            Globali[spettro] = globali;
            return globali.Valori.Keys.ToArray();
        }

        /// <summary>Lowest and highest level of the bars and of the spectra shown over them.</summary>
        public (double min, double max) GetMinMax()
        {
            var livelli = BarValues.Concat(SpettriMedi.Values.SelectMany(l => l)).Where(double.IsFinite).ToList();
            return livelli.Count > 0 ? (livelli.Min(), livelli.Max()) : (0, 0);
        }

        /// <summary>Lowest and highest level of the bars, of the spectra and of their global levels.</summary>
        public (double min, double max) GetMinMaxWithGlobali()
        {
            var (min, max) = GetMinMax();
            var globali = Globali.Values.SelectMany(g => g.ToArray()).Where(double.IsFinite).ToList();
            return globali.Count > 0 ? (Math.Min(min, globali.Min()), Math.Max(max, globali.Max())) : (min, max);
        }

        /// <summary>The global level at position (0 for the first weighting…) of each spectrum shown, e.g. "A: 65.2 (max)".</summary>
        public string GetGlobalText(double position, ScalaGrafica scala)
        {
            var index = (int)Math.Round(position);
            var righe = Globali.Where(g => index >= 0 && index < g.Value.Valori.Count).Select(g =>
            {
                var (nome, valore) = g.Value.Valori.ElementAt(index);
                return $"{nome}: {(scala == ScalaGrafica.Logaritmica ? Math.Pow(10, valore) : valore):N1} ({g.Key})";
            });
            return string.Join(Environment.NewLine, righe);
        }

        /// <summary>True when the bars take the colours of the colour map (<see cref="Settings"/>) by their level.</summary>
        public bool SpettroPieno { get; set; }

        /// <summary>The colour map's palette the bars follow when <see cref="SpettroPieno"/>.</summary>
        public ColorbarSettingsVM Settings { get; set; }

        /// <summary>Draws the bars again with the current settings (set by the plot that shows them).</summary>
        public Action RefreshAction { get; set; }

        /// <summary>Puts a cursor on the bar of the band index (set by the plot that shows them).</summary>
        public Action<int> HilightBarAction { get; set; }

        public void Refresh() => RefreshAction?.Invoke();

        /// <summary>The tonal component last shown by HilightTonale, which the toolbar's ButtonConfermaTonale confirms.</summary>
        public Interfaces.SingolaTonale Tonale { get; private set; }

        /// <summary>Shows the band of tonale with a cursor on its bar (nothing when the band is not shown).</summary>
        public void HilightTonale(Interfaces.SingolaTonale tonale)
        {
            Tonale = tonale;
            var index = Bands.IndexOf(tonale.Band);
            if (index >= 0)
                HilightBarAction?.Invoke(index);
        }

        /// <summary>Confirms the tonal component shown for its time slot of the project's standard.</summary>
        public void ConfermaTonale()
        {
            if (Tonale == null || MainVM?.CurrentProject == null)
                return;
            Tonale.Conferma(MainVM.CurrentProject.Config?.NormativaDiRiferimento?.FasceOrarie);
            MainVM.CurrentProject.Status = ModifyStatus.Modified;
        }

        /// <summary>Adds the spectrum shown to the project's measurements (set by the view that asks the user).</summary>
        public Action<MainWindowViewModel, SpectralHistogramVM> AddToProjectMeasurementsAction { get; set; }
    }
}
