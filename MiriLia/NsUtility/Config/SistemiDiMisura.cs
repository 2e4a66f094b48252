using System.ComponentModel;
using MiriLia.NsModules.Legacy;

namespace MiriLia.NsUtility.Config
{
    /// <summary>A measuring system of the settings: its instruments and its calibration levels.</summary>
    public class SistemiDiMisura
    {
        public SistemiDiMisura()
        {
        }

        /// <summary>A copy with copies of the instruments.</summary>
        public SistemiDiMisura(SistemiDiMisura s)
        {
            Name = s.Name;
            LivelloCalibrazione = s.LivelloCalibrazione;
            LivelloCorrezione = s.LivelloCorrezione;
            var fonometro = s.StrumentiMisurazione.FirstOrDefault(m => m.Strumento == StrumentazioneEnum.SoundLevelMeter);
            StrumentiMisurazione = s.StrumentiMisurazione.Select(m => new StrumentoMisurazione(m, m == fonometro ? null : fonometro)).ToList();
        }

        public string Name { get; set; }
        /// <summary>Level of the calibrator (dB).</summary>
        public double LivelloCalibrazione { get; set; } = 94;
        /// <summary>Correction applied to the measured levels (dB).</summary>
        public double LivelloCorrezione { get; set; }
        public List<StrumentoMisurazione> StrumentiMisurazione { get; set; } = new List<StrumentoMisurazione>();
    }

    /// <summary>Units of a calibration certificate's validity, numbered as StrumentoMisurazione.DurataCertificatoUnit.</summary>
    public enum SuddivisioniTemporaliEnum
    {
        [Description("Giorni")]
        Giorni = 1,
        [Description("Settimane")]
        Settimane = 2,
        [Description("Mesi")]
        Mesi = 3,
        [Description("Anni")]
        Anni = 4,
    }

    /// <summary>An entry of the certificate validity unit list: its number and its label.</summary>
    public class SuddivisioniTemporali(SuddivisioniTemporaliEnum value, string name)
    {
        public int Value { get; } = (int)value;
        public string Name { get; } = name;
    }
}
