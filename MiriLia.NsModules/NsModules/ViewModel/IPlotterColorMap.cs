using MiriLia.NsModules.Db;
using MiriLia.NsUtility;

using System.Collections.Generic;
using System.Drawing;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// A plotter for colour-map (spectrogram) data, with a Z axis for intensity and a colour bar.
    /// </summary>
    public interface IPlotterColorMap : IPlotter
    {
        /// <summary>
        /// Sposta il Cursore in maniera discreta facendolo coincidere il passo del time history
        /// contenuto all'interno del Plotter.
        /// Aggiorna i valori del cursore impostando i valori in funzione della posizione del dato selezionabile.
        /// </summary>
        /// <param name="key">Plot index</param>
        /// <param name="vertical">Indica se il posizionamento è per cursore orizzontale o verticale.</param>
        /// <param name="isModified">Indica se il posizionamento produce delle modifiche.</param>
        void CursorMove(int key, bool vertical = true, bool isModified = true);

        /// <summary>
        /// Builds the colour bar from the intensity classes. Values below the lowest class or above
        /// the highest take underIntensity or overIntensity.
        /// </summary>
        void SetColorBar(IList<ColorIntensity> coloriIntensità, double ampiezzaClassi, Color underIntensity, Color overIntensity);

        /// <summary>
        /// Splits the overall range into classes of the given width. For example, 30 to 90 with a
        /// width of 10 gives 6 classes.
        /// </summary>
        IList<ColorIntensity> GetIntiensities(Intervallo<double> intervalloComplessivo, double ampiezzaClassi);
    }
}
