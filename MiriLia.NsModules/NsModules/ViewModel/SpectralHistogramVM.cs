using System;
using System.Collections.Generic;
using MiriLia.NsModules.Db;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// View model of the spectral histogram: the band levels of the measurement at the cursor
    /// time (BarValues) and the program that shows it.
    /// </summary>
    public class SpectralHistogramVM : SpectralVMBase
    {
        private List<double> _barValues = new List<double>();

        public SpectralHistogramVM(MainWindowViewModel mainVM, ModulesEnum module) : base(mainVM)
        {
            Module = module;
        }

        public ModulesEnum Module { get; set; }

        /// <summary>Level of each band, in the order of <see cref="SpectralVMBase.Bands"/>.</summary>
        public List<double> BarValues { get => _barValues; set { _barValues = value ?? new List<double>(); OnPropertyChanged(nameof(BarValues)); } }

        /// <summary>Adds the spectrum shown to the project's measurements (set by the view that asks the user).</summary>
        public Action<MainWindowViewModel, SpectralHistogramVM> AddToProjectMeasurementsAction { get; set; }
    }
}
