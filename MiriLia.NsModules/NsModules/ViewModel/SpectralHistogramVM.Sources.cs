using System.Linq;
using MiriLia.NsModules.ViewModel;

namespace MiriLia.NsModules.ViewModel
{
    public partial class SpectralHistogramVM
    {
        private List<NsSorgenteView> _sorgentiDisponibili = new List<NsSorgenteView>();

        /// <summary>The sources (not masks) the active view shows, whose spectrum the histogram can give.</summary>
        public List<NsSorgenteView> SorgentiDisponibili { get => _sorgentiDisponibili; set { _sorgentiDisponibili = value; OnPropertyChanged(nameof(SorgentiDisponibili)); } }

        /// <summary>Takes the sources the results panel lists as shown in the active view.</summary>
        public void SetSorgentiDisponibili() =>
            SorgentiDisponibili = MainVM?.TabRisultati.SorgentiDisponibili.Where(s => s.InVista && !s.Maschera && !s.IsImpulse).ToList() ?? new List<NsSorgenteView>();
    }
}
