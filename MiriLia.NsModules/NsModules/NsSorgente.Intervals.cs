using System;
using System.Linq;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;

namespace MiriLia.NsModules
{
    public partial class NsSorgente
    {
        private bool _inVista;
        private bool _inEdit;

        /// <summary>True when the source is shown in the active analysis window.</summary>
        public bool InVista { get => _inVista; set { _inVista = value; OnPropertyChanged(nameof(InVista)); } }

        /// <summary>True while its intervals are being edited on the plot.</summary>
        public bool InEdit { get => _inEdit; set { _inEdit = value; OnPropertyChanged(nameof(InEdit)); } }

        /// <summary>Takes the stored source, colour, state and measured intervals of src.</summary>
        public void SetIdentical(NsSorgente src)
        {
            Sorgente = src.Sorgente;
            Color = src.Color;
            InVista = src.InVista;
            InEdit = src.InEdit;
            IntervalliConLivelli = src.IntervalliConLivelli;
            OnPropertyChanged(nameof(Name));
        }

        /// <summary>
        /// Measures the intervals (with enableLeq) on the measurement of misuraView, or else on the one selected;
        /// without enableLeq the intervals are kept without levels.
        /// </summary>
        public void SetLivelliIntervalli(MainWindowViewModel mainVM, NsMisuraView misuraView = null, bool enableLeq = false)
        {
            var misura = misuraView?.Misura ?? mainVM.MisuraSelected;
            if (enableLeq && misura?.MainTimeHistory != null)
                SetLivelliIntervalli(misura);
            else
                IntervalliConLivelli = Intervalli.OrderBy(i => i.Start).ToList();
        }

        /// <summary>The measured interval that holds the instant, null when none does.</summary>
        public IntervalloSorgente FindIntervalloByTimestamp(DateTime timestamp) =>
            IntervalliConLivelli.FirstOrDefault(i => i.Internal.Start <= timestamp && timestamp <= i.Internal.End);

        /// <summary>Index (between start and end) of the measured interval that holds the instant, by halving the range; -1 when none does.</summary>
        public int FindIntervalloByTimestamp(DateTime timestamp, int start, int end)
        {
            while (start <= end)
            {
                int mezzo = (start + end) / 2;
                var intervallo = IntervalliConLivelli[mezzo].Internal;
                if (timestamp < intervallo.Start)
                    end = mezzo - 1;
                else if (timestamp > intervallo.End)
                    start = mezzo + 1;
                else
                    return mezzo;
            }
            return -1;
        }
    }
}
