using System.Collections.ObjectModel;
using System.Drawing;
using MiriLia.NsModules.Db;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// The colour scale of a sonogram being edited: the colour of each level class, the class width,
    /// the colours under and over the scale, and whether the spectrum is drawn as filled bars.
    /// </summary>
    public class ColorbarSettingsVM : ViewModelBase
    {
        public ColorbarSettingsVM(List<ColorIntensity> intensities, UnitàDiMisura unitàDiMisura)
        {
            UnitàDiMisura = unitàDiMisura;
            Intensities = new ObservableCollection<ColorIntensity>(intensities.Select(c => new ColorIntensity
            {
                Color = c.Color,
                Range = new Intervallo<double> { Start = c.Range.Start, End = c.Range.End }
            }));
            if (intensities.Count > 0)
                AmpiezzaClassiIntensità = intensities[0].Range.End - intensities[0].Range.Start;
        }

        public UnitàDiMisura UnitàDiMisura { get; }
        public ObservableCollection<ColorIntensity> Intensities { get; }
        public double AmpiezzaClassiIntensità { get; set; } = 5;
        public Color ColorUnderIntensity { get; set; } = Color.Black;
        public Color ColorOverIntensity { get; set; } = Color.White;
        public bool SpettroPieno { get; set; }
    }
}
