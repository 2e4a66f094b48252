using MiriLia.NsModules.Model;
using System.Windows.Controls;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// The time history of the selected frequency band of a spectrogram: the host puts its profile plot in Tag.
    /// </summary>
    public partial class SpectralTimeHistoryControl : UserControl
    {
        public Misura Misura { get; set; }

        public SpectralTimeHistoryControl()
        {
            InitializeComponent();
        }
    }
}
