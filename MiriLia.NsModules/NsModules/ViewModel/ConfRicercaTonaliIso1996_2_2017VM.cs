using MiriLia.NsModules.Db;
using MiriLia.NsModules.Interfaces;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// Settings of the ISO 1996-2:2017 survey search of tonal components on the active view's
    /// spectrum: the source whose intervals are searched and, per frequency range, by how much a
    /// band must exceed both neighbours (defaults 15, 8 and 5 dB for 25–125, 160–400 and
    /// 500–10000 Hz).
    /// </summary>
    public class ConfRicercaTonaliIso1996_2_2017VM : ViewModelBase
    {
        public ConfRicercaTonaliIso1996_2_2017VM(RicercaTonaliSurveyParameters pars, MainWindowViewModel mainVM)
        {
            MainVM = mainVM;
            // The sources the results panel lists as available (as ConfRicercaTonaliVM), the whole measurement first.
            Sorgenti = mainVM.TabRisultati.SorgentiDisponibili.Select(sv => sv.Internal).ToList();
            var misura = mainVM.VistaAttiva?.FirstMisuraAssociata;
            if (misura?.Intervallo != null)
                Sorgenti.Insert(0, NsSorgente.GetSorgenteInteraMisura2(misura.Intervallo));
            SorgenteSelezionata = Sorgenti.FirstOrDefault();
            LowFrequency = pars?.lowFrequency ?? new Intervallo<double> { Start = 25, End = 125 };
            MediumFrequency = pars?.mediumFrequency ?? new Intervallo<double> { Start = 160, End = 400 };
            HighFrequency = pars?.highFrequency ?? new Intervallo<double> { Start = 500, End = 10000 };
            LowFrequencyThreshold = pars?.lowFrequencyThreshold ?? 15;
            MediumFrequencyThreshold = pars?.mediumFrequencyThreshold ?? 8;
            HighFrequencyThreshold = pars?.highFrequencyThreshold ?? 5;
        }

        public MainWindowViewModel MainVM { get; }
        public List<NsSorgente> Sorgenti { get; }
        public NsSorgente SorgenteSelezionata { get; set; }
        public Intervallo<double> LowFrequency { get; set; }
        public Intervallo<double> MediumFrequency { get; set; }
        public Intervallo<double> HighFrequency { get; set; }
        public double LowFrequencyThreshold { get; set; }
        public double MediumFrequencyThreshold { get; set; }
        public double HighFrequencyThreshold { get; set; }

        /// <summary>
        /// The search on the spectra of the active measurement inside the chosen source's intervals;
        /// the ranges and thresholds are kept for the next time.
        /// </summary>
        public RicercaTonaliSurveyParameters GetParameters()
        {
            var misura = MainVM.VistaAttiva.FirstMisuraAssociata;
            var intervalli = SorgenteSelezionata.Sorgente.Intervalli;
            var th = misura.MainTimeHistory;
            var indici = Enumerable.Range(0, th.Count).Where(i => IntervalloDateTime.PointIn(intervalli, th.Timestamps[i], true)).ToArray();
            var salvati = new RicercaTonaliSurveyParameters
            {
                lowFrequency = LowFrequency,
                mediumFrequency = MediumFrequency,
                highFrequency = HighFrequency,
                lowFrequencyThreshold = LowFrequencyThreshold,
                mediumFrequencyThreshold = MediumFrequencyThreshold,
                highFrequencyThreshold = HighFrequencyThreshold
            };
            Configurator.Instance.MainSettings2.FormsConfig.ConfRicercaTonaliIso1996_2_2017 = salvati;
            Configurator.Instance.Save();
            return new RicercaTonaliSurveyParameters
            {
                spettro = new TimeHistory
                {
                    Name = th.Name,
                    Period = th.Period,
                    Timestamps = indici.Select(i => th.Timestamps[i]).ToArray(),
                    Values = indici.Select(i => th.Values[i]).ToArray()
                },
                bands = ((OctaveMeasureDoc)misura.Metadata).bands,
                lowFrequency = salvati.lowFrequency,
                mediumFrequency = salvati.mediumFrequency,
                highFrequency = salvati.highFrequency,
                lowFrequencyThreshold = salvati.lowFrequencyThreshold,
                mediumFrequencyThreshold = salvati.mediumFrequencyThreshold,
                highFrequencyThreshold = salvati.highFrequencyThreshold,
                documentId = misura.Document?.Id
            };
        }
    }
}
