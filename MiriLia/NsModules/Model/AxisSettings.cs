using MiriLia.NsUtility;

namespace MiriLia.NsModules.Model
{
    /// <summary>
    /// The axis ranges of a project's plots: of the level spectra and of the reverberation plots.
    /// A range with Start 0 is not set, and the plot keeps its own.
    /// </summary>
    public class AxisSettings
    {
        public AxisSettings()
        {
        }

        public AxisSettings(AxisSettings src)
        {
            LevelsSettings = new AxisSettingsLevels
            {
                AscissaFrequenza = Copia(src.LevelsSettings.AscissaFrequenza),
                AmpiezzadB = Copia(src.LevelsSettings.AmpiezzadB)
            };
            ReverberationSettings = new AxisSettingsReverberation
            {
                AscissaFrequenza = Copia(src.ReverberationSettings.AscissaFrequenza),
                AscissaTempo = Copia(src.ReverberationSettings.AscissaTempo),
                AmpiezzadB = Copia(src.ReverberationSettings.AmpiezzadB),
                AmpiezzadBRelativa = Copia(src.ReverberationSettings.AmpiezzadBRelativa),
                AmpiezzaTempo = Copia(src.ReverberationSettings.AmpiezzaTempo)
            };
        }

        public AxisSettingsLevels LevelsSettings { get; set; } = new();
        public AxisSettingsReverberation ReverberationSettings { get; set; } = new();

        internal static Intervallo<double> Copia(Intervallo<double> i) => new() { Start = i.Start, End = i.End };
    }

    /// <summary>The frequency (Hz) and level (dB) ranges of the level spectra.</summary>
    public class AxisSettingsLevels
    {
        public Intervallo<double> AscissaFrequenza { get; set; } = new();
        public Intervallo<double> AmpiezzadB { get; set; } = new();
    }

    /// <summary>
    /// The ranges of the reverberation plots: frequency (Hz) and reverberation time of the decay
    /// plot, time and level (absolute and relative dB) of the time plot.
    /// </summary>
    public class AxisSettingsReverberation
    {
        public Intervallo<double> AscissaFrequenza { get; set; } = new();
        public Intervallo<double> AscissaTempo { get; set; } = new();
        public Intervallo<double> AmpiezzadB { get; set; } = new();
        public Intervallo<double> AmpiezzadBRelativa { get; set; } = new();
        public Intervallo<double> AmpiezzaTempo { get; set; } = new();

        /// <summary>Takes the level range typed when it runs the way the limits run (upward; the relative one downward
        /// from 0) inside them; otherwise keeps the one it has.</summary>
        public void OnAmpiezzadbChanged(Intervallo<double> valore, Intervallo<double> limiti)
        {
            if (Valido(valore, limiti))
                AmpiezzadB = valore;
        }

        public void OnAmpiezzadbRelativaChanged(Intervallo<double> valore, Intervallo<double> limiti)
        {
            if (Valido(valore, limiti))
                AmpiezzadBRelativa = valore;
        }

        private static bool Valido(Intervallo<double> valore, Intervallo<double> limiti)
        {
            var verso = Math.Sign(limiti.End - limiti.Start);
            return verso * (valore.End - valore.Start) > 0 && verso * (valore.Start - limiti.Start) >= 0 && verso * (limiti.End - valore.End) >= 0;
        }
    }
}
