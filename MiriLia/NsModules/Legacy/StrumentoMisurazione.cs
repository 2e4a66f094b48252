/*
 * Models one measuring instrument with its manufacturer, model, serial number and calibration
 * certificate, raising PropertyChanged from each setter so bound views refresh. Both constructors
 * set Strumento first, derive the edit flags from that instrument kind, then fill identity and
 * certificate fields either from a reference sound level meter or from an earlier instance. The
 * certificate expiry is computed from the certificate date plus a duration whose unit is an
 * integer code.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;

namespace MiriLia.NsModules.Legacy
{
    public class StrumentoMisurazione : INotifyPropertyChanged
    {
        public bool CanEditSerialNumber { get; set; } = true;

        public bool CanEditCertificato { get; set; } = true;

        private DateTime? _dataCertificatoTaratura = null;

        private string _manifacturer = string.Empty;
        private string _model = string.Empty;
        private string _serialNumber = string.Empty;

        private string _certificatoTaratura = string.Empty;

        /// <summary>
        /// Unit code 4 is read as years by DurataCertificatoTimeSpan, so the default duration is
        /// one 365-day span.
        /// </summary>
        int _durataCertificato = 1;
        int _durataCertificatoUnit = 4;

        public StrumentoMisurazione()
        {
        }

        public StrumentoMisurazione(StrumentazioneEnum strumento, string manifacturer, StrumentoMisurazione fonometro, string strumentoName)
        {
            // Strumento must be assigned before SetEditableProperties, because both edit flags
            // depend on it, and SetInheritedProperties in turn reads those flags.
            Strumento = strumento;
            Manifacturer = manifacturer;

            SetEditableProperties();
            // With no earlier instance, editable fields end up null, Manifacturer keeps the value
            // just assigned, and the durations reset to 1 and 4.
            SetInheritedProperties(null, fonometro);

            StrumentoName = strumentoName;
        }

        /// <summary>
        /// Copies an existing instance; s must not be null because s.Strumento is read directly.
        /// </summary>
        public StrumentoMisurazione(StrumentoMisurazione s, StrumentoMisurazione fonometro)
        {
            Strumento = s.Strumento;

            SetEditableProperties();
            SetInheritedProperties(s, fonometro);

            StrumentoName = s.StrumentoName;
        }


        /// <summary>
        /// Lista di tutti gli strumenti che formano la catena fonometrica
        /// </summary>
        public static List<StrumentazioneEnum> SoundLevelMeterChain =>
            new List<StrumentazioneEnum>()
            {
                StrumentazioneEnum.Preamplifier,
                StrumentazioneEnum.ExtensionCable,
                StrumentazioneEnum.Microphone,
                StrumentazioneEnum.Windshield
            };

        public StrumentazioneEnum Strumento { get; set; }

        public string StrumentoName { get; set; }

        public string Manifacturer
        {
            get { return _manifacturer; }
            set { _manifacturer = value; OnPropertyChanged("Manifacturer"); }
        }

        public string Model
        {
            get { return _model; }
            set { _model = value; OnPropertyChanged("Model"); }
        }

        public string SerialNumber
        {
            get { return _serialNumber; }
            set { _serialNumber = value; OnPropertyChanged("SerialNumber"); }
        }

        public string CertificatoTaratura
        {
            get { return _certificatoTaratura; }
            // HasCertificatoTaratura is derived from this value, so it is notified too.
            set { _certificatoTaratura = value; OnPropertyChanged("CertificatoTaratura"); OnPropertyChanged("HasCertificatoTaratura"); }
        }

        public DateTime? DataCertificatoTaratura
        {
            get { return _dataCertificatoTaratura; }
            set { _dataCertificatoTaratura = value; OnPropertyChanged("DataCertificatoTaratura"); OnPropertyChanged("HasCertificatoTaratura"); }
        }
        public int DurataCertificato
        {
            get { return _durataCertificato; }
            set { _durataCertificato = value; OnPropertyChanged("DurataCertificato"); }
        }

        public int DurataCertificatoUnit
        {
            get { return _durataCertificatoUnit; }
            set { _durataCertificatoUnit = value; OnPropertyChanged("DurataCertificatoUnit"); }
        }

        public TimeSpan DurataCertificatoTimeSpan
        {
            get
            {
                // Codes map to days, weeks of 7 days, months of 30 days and years of 365 days; any
                // other code falls back to days. Example: duration 2 with unit 3 gives 60 days.
                switch (DurataCertificatoUnit)
                {
                    case 1:
                        return TimeSpan.FromDays(DurataCertificato);
                    case 2:
                        return TimeSpan.FromDays(DurataCertificato * 7);
                    case 3:
                        return TimeSpan.FromDays(DurataCertificato * 30);
                    case 4:
                        return TimeSpan.FromDays(DurataCertificato * 365);
                    default:
                        return TimeSpan.FromDays(DurataCertificato);
                }
            }
        }

        public DateTime ExpiringDate
        {
            get
            {
                // A certificate without a date is treated as never expiring.
                if (!DataCertificatoTaratura.HasValue) return DateTime.MaxValue;

                // DateTime.Add throws ArgumentOutOfRangeException if the sum passes
                // DateTime.MaxValue.
                return DataCertificatoTaratura.Value.Add(DurataCertificatoTimeSpan);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propname)
        {
            // Any exception thrown by a subscriber is discarded, so a setter never propagates it.
            try
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propname));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// True only when the certificate text is non-empty and a date is set.
        /// </summary>
        public bool HasCertificatoTaratura => string.IsNullOrEmpty(CertificatoTaratura) ? false : DataCertificatoTaratura.HasValue;


        private void SetEditableProperties()
        {
            // Members of the sound level meter chain cannot edit the certificate, so they take it
            // from the reference meter.
            CanEditCertificato = SoundLevelMeterChain.Any(s => s == Strumento) ? false : true;
            // Octave and third-octave filters cannot edit the serial number, so they take
            // manufacturer, model and serial number from the reference meter.
            CanEditSerialNumber = (Strumento == StrumentazioneEnum.FilterOctave || Strumento == StrumentazioneEnum.FilterThirdOctave) ? false : true;
        }

        private void SetInheritedProperties(StrumentoMisurazione s, StrumentoMisurazione fonometro)
        {
            // The reference meter is used only when it is given and the field group is locked;
            // otherwise values come from the earlier instance.
            if (fonometro != null && !CanEditSerialNumber)
            {
                //Eredito dal fonometro
                Manifacturer = fonometro.Manifacturer;
                Model = fonometro.Model;
                SerialNumber = fonometro.SerialNumber;
            }
            else
            {
                //Eredito dal vecchio oggetto
                Manifacturer = s != null ? s.Manifacturer : Manifacturer;
                Model = s?.Model;
                SerialNumber = s?.SerialNumber;
            }

            if (fonometro != null && !CanEditCertificato)
            {
                //Eredito dal fonometro
                CertificatoTaratura = fonometro.CertificatoTaratura;
                DataCertificatoTaratura = fonometro.DataCertificatoTaratura;
                DurataCertificato = fonometro.DurataCertificato;
                DurataCertificatoUnit = fonometro.DurataCertificatoUnit;
            }
            else
            {
                //Eredito dal vecchio oggetto
                CertificatoTaratura = s?.CertificatoTaratura;
                DataCertificatoTaratura = s?.DataCertificatoTaratura;
                // These fallbacks match the field initialisers, so a new instance without a source
                // keeps one year.
                DurataCertificato = s?.DurataCertificato ?? 1;
                DurataCertificatoUnit = s?.DurataCertificatoUnit ?? 4;
            }
        }
    }
}
