/*
 * Holds the data of a legacy noise report: charts, tables with column and group headers,
 * environmental-level results per source, LAeq,TR summaries keyed by day and time slot, time
 * intervals and source events. Most types only carry values. The logic sits in the
 * Caption/Didascalia getters, SetType, GetKeyFromTag, interval formatting and
 * ReportTemplateGeneral.GetField. GetField turns a template field name into a value. It picks the
 * first instrument of each kind from Strumentazione, maps the name through GetFieldName and
 * returns the matching property. For several instruments it falls back to the sound level meter's
 * data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MiriLia.NsModules.Legacy
{
    /// <summary>
    /// Pairs a rendered bitmap with the caption text shown for it.
    /// </summary>
    public class LegacyReportGrafico
    {
        public System.Drawing.Bitmap Bitmap { get; set; }
        public String Didascalia { get; set; }
    }

    /// <summary>
    /// Table content kept as rows of untyped cells, with a header and type for each column in
    /// Columns and optional grouped headers in Gruppi.
    /// </summary>
    public class LegacyReportTabella
    {
        /// <summary>
        /// This is a public field, not a property like its siblings. Json.NET still serializes
        /// public fields by default.
        /// </summary>
        public String Didascalia;
        public List<List<Object>> ObjTable { get; set; }
        public List<LegacyReportTabellaColumn> Columns { get; set; }
        public List<LegacyReportTabellaGroup> Gruppi { get; set; }
        /// <summary>
        /// When Gruppi is null, Gruppi?.Count is null and the lifted comparison null &gt; 0 is
        /// false. So HasGroup is false for both a null list and an empty one.
        /// </summary>
        public Boolean HasGroup => Gruppi?.Count > 0;
    }

    public class LegacyReportTabellaColumn
    {
        public LegacyReportTabellaColumn(String header, Type dataType)
        {
            Header = header;
            DataType = dataType;
        }
        public String Header { get; set; }
        public Type DataType { get; set; }
    }

    public class LegacyReportTabellaGroup
    {
        public LegacyReportTabellaGroup(String header, Int32 numCells)
        {
            Header = header;
            NumCells = numCells;
        }
        public String Header { get; set; }
        public Int32 NumCells { get; set; }
    }

    public class LegacyReportLivelloAmbientale
    {
        /// <summary>
        /// Starts empty, so Caption returns Name until a non-empty caption is assigned. Assigning
        /// null or an empty string makes Caption return Name again.
        /// </summary>
        private String _didascalia = String.Empty;
        public String Name { get; set; }
        public String Caption
        {
            get
            {
                if (!String.IsNullOrEmpty(_didascalia))
                    return _didascalia;
                return Name;
            }
            set { _didascalia = value; }
        }
        public String Id { get; set; }
        public Double BonusPartialTime { get; set; } = 0.0;
        public Double LD { get; set; }
        public Double LR { get; set; }
        public Double LAeq { get; set; }
        public Double LA { get; set; }
        public Double LC { get; set; }
        public Double Ki { get; set; } = 0.0;
        public Double Kt { get; set; } = 0.0;
        public Double Kb { get; set; } = 0.0;
        public Double InputThreshold { get; set; }
        public Boolean InputThresholdOver { get; set; }
        public Double DifferentialThreshold { get; set; }
        public Boolean DifferentialThresholdOver { get; set; }
        public Double EmissionThreshold { get; set; }
        public Boolean EmissionThresholdOver { get; set; }
        public String Normativa { get; set; }
        public String FasciaOraria { get; set; }
        public String AcusticArea { get; set; }
        public TimeSpan TotalSourceLength { get; set; }
        public TimeSpan ConfiguratedSourceLength { get; set; }
        public TimeSpan MeasurementTotalLength { get; set; }
        public TimeSpan TimeSlotSourceLength { get; set; }
        public String Parameter { get; set; }
        public Int32 ImpulsesMaxFrequency { get; set; }
        public LegacyIntervalloDateTime ImpulsesMaxFrequencyHour { get; set; }
        public Int32 ImpulsesMaxFrequencyThreshold { get; set; }
        public Double ToneFrequecy { get; set; }
        public Double ToneLength { get; set; }
        public Double TonePressuredB { get; set; }
        public LegacyIntervalloDateTime ToneActivationTime { get; set; }
    }

    public class LegacyReportLAeqTR
    {
        /// <summary>
        /// Same fallback as in LegacyReportLivelloAmbientale: Didascalia yields Name whenever the
        /// stored caption is null or empty.
        /// </summary>
        private String _didascalia = String.Empty;
        public String Name { get; set; }
        public String Didascalia
        {
            get
            {
                if (!String.IsNullOrEmpty(_didascalia))
                    return _didascalia;
                return Name;
            }
            set { _didascalia = value; }
        }
        public String Id { get; set; }
        public List<LegacyNsLaeqTR> Riassunto { get; set; }
        public List<LegacyIntervalloSorgente> Eventi { get; set; }
        /// <summary>
        /// JsonIgnore keeps the raw spreadsheet bytes out of serialized JSON, while ExcelLaeqTrName
        /// below is still written.
        /// </summary>
        [JsonIgnore]
        public Byte[] ExcelLaeqTr { get; set; }
        public String ExcelLaeqTrName { get; set; }
        [JsonIgnore]
        public Byte[] ExcelEventi { get; set; }
        public String ExcelEventiName { get; set; }
        /// <summary>
        /// The in-memory event table is also left out of JSON, so a deserialized instance has
        /// TblEventi null.
        /// </summary>
        [JsonIgnore]
        public LegacyReportTabella TblEventi { get; set; }
        public ReportLaeqTrType Type { get; set; }

        /// <summary>
        /// Maps a text option to the report type, with "all" giving None. Matching is exact and
        /// case-sensitive. Any other string, including null, hits no case and leaves Type as it
        /// was.
        /// </summary>
        public void SetType(String property)
        {
            switch (property)
            {
                case "all":
                    Type = ReportLaeqTrType.None;
                    break;
                case "event":
                    Type = ReportLaeqTrType.Eventi;
                    break;
                case "table":
                    Type = ReportLaeqTrType.Tabella;
                    break;
            }
        }
    }

    public class LegacyNsLaeqTR
    {
        public String SorgenteName { get; set; }
        public String SorgenteId { get; set; }
        public String MisuraName { get; set; }
        public String MisuraId { get; set; }
        public LegacyNsLaeqTRPerSorgente LaeqTRPerSorgente { get; set; }
    }
    public class LegacyNsLaeqTRPerSorgente
    {
        public Dictionary<Int64, LegacyNsLaeqTRPerSorgenteGiorno> Date { get; set; }
    }
    public class LegacyNsLaeqTRPerSorgenteGiornoFascia
    {
        public Int32 Ripetizioni { get; set; }
        public Double LaeqSEL { get; set; }
        public Int32 NumCampioni { get; set; }
    }
    public class LegacyNsLaeqTRPerSorgenteGiorno
    {
        /// <summary>
        /// Returns the first key in the dictionary's enumeration order, or null when the dictionary
        /// is empty. It reads FasciaOrariaName directly, so that property must be set. JsonIgnore
        /// stops this derived value from being serialized alongside the dictionary.
        /// </summary>
        [JsonIgnore]
        public String Fascia_zero => FasciaOrariaName.Keys.FirstOrDefault();
        public Dictionary<String, LegacyNsLaeqTRPerSorgenteGiornoFascia> FasciaOrariaName { get; set; }
    }
    public class LegacyIntervalloDateTime
    {
        public String Id { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public String Name { get; set; }
        public Int32 NumCampioni { get; set; }
        public Double Leq { get; set; }
        public Double Max { get; set; }
        public LegacyIntervalloDateTime[] Rumore { get; set; }
        public Int32 Progressivo { get; set; }
        public DateTime MaxtimeStamp { get; set; }

        /// <summary>
        /// Both ends use a day-first date with milliseconds after a comma, e.g. "05/03/2021
        /// 14:07:09,250 - 05/03/2021 14:12:00,000". In .NET custom formats '/' and ':' are the
        /// culture's separators, so some cultures render them differently.
        /// </summary>
        public override String ToString()
        {
            return $"{Start:dd/MM/yyyy HH:mm:ss,fff} - {End:dd/MM/yyyy HH:mm:ss,fff}";
        }
    }
    public class LegacyIntervalloSorgente
    {
        public LegacyIntervalloDateTime Internal { get; set; }
        public Double LeqRumorePrima { get; set; }
        public Double LeqRumoreDopo { get; set; }
        public Double LeqRumore { get; set; }
        public Double Sel { get; set; }
        public String SorgenteName { get; set; }
        public String SorgenteId { get; set; }
    }

    public class LegacyObjectTable
    {
        public ObjTableType Type { get; set; }
        public Byte[] Tabella { get; set; }
        public String Didascalia { get; set; }
    }

    public class LegacySorgenteLivelli
    {
        public String Caption { get; set; } = String.Empty;
        public Dictionary<String, Dictionary<String, Object>> Livelli { get; set; } = new Dictionary<String, Dictionary<String, Object>>();

        /// <summary>
        /// Keeps the second- and third-to-last underscore-separated parts, then strips a leading
        /// "[[". Example: "[[X_Y_Z" splits into ["[[X","Y","Z"], giving "[[X_Y" and then "X_Y".
        /// "a_b_c_d" gives "b_c". With fewer than three parts the whole tag is used, so "[[X_Y"
        /// becomes "X_Y". A null tag fails at Split.
        /// </summary>
        public static String GetKeyFromTag(String tag)
        {
            var match = tag;
            var sTag = tag.Split('_');
            if (sTag.Length >= 3)
            {
                match = sTag[sTag.Length - 3] + "_" + sTag[sTag.Length - 2];
            }
            if (match.StartsWith("[["))
                match = match.Substring(2);
            return match;
        }
    }

    public class LegacyStatistiche
    {
        public Dictionary<Int32, Double> Percentili { get; set; }
    }

    public class ReportTemplateGeneral : ReportTemplate
    {
        public String Località { get; set; }
        public LegacyReportTabella TabellaLimitiTerritoriali { get; set; }
        public List<StrumentoMisurazione> Strumentazione { get; set; }
        public String Cliente { get; set; }
        public String IndirizzoCliente { get; set; }
        public String Responsabile { get; set; }
        public String IndirizzoResponsabile { get; set; }
        public String ContattiResponsabile { get; set; }
        public String Note { get; set; }
        public String CertificatoResponsabile { get; set; }
        public String Sperimentatore { get; set; }
        public Double Temperatura { get; set; }
        public Double Pressione { get; set; }
        public Double Umidità { get; set; }
        public RegolazioneSensibilitàAcustica RegSensibilità { get; set; }
        public DateTime MeasurementsDate { get; set; }
        public Boolean LowFrequencyAnalysis { get; set; }
        public Boolean HighFrequencyAnalysis { get; set; }

        /// <summary>
        /// Both colour outputs are always wdColorAutomatic here. exclude becomes true only when a
        /// non-empty mapped name matches no case. A null or empty fieldName, or an empty mapped
        /// name, returns null with exclude false.
        /// </summary>
        public override Object GetField(String fieldName, out Microsoft.Office.Interop.Word.WdColor bgColor, out Microsoft.Office.Interop.Word.WdColor fgColor, out Boolean exclude)
        {
            bgColor = Microsoft.Office.Interop.Word.WdColor.wdColorAutomatic;
            fgColor = Microsoft.Office.Interop.Word.WdColor.wdColorAutomatic;
            Object result = null;
            exclude = false;
            if (!String.IsNullOrEmpty(fieldName))
            {
                // Each lookup takes the first instrument of that kind, and later entries of the
                // same kind are ignored. If Strumentazione is null, all eight stay null and the
                // instrument cases below fall back to empty strings or DateTime.MinValue.
                StrumentoMisurazione fonometro = Strumentazione?.FirstOrDefault(s => s.Strumento == StrumentazioneEnum.SoundLevelMeter);
                StrumentoMisurazione audioCond = Strumentazione?.FirstOrDefault(s => s.Strumento == StrumentazioneEnum.Preamplifier);
                StrumentoMisurazione microphone = Strumentazione?.FirstOrDefault(s => s.Strumento == StrumentazioneEnum.Microphone);
                StrumentoMisurazione cal = Strumentazione?.FirstOrDefault(s => s.Strumento == StrumentazioneEnum.AcousticCalibrator);
                StrumentoMisurazione cavo = Strumentazione?.FirstOrDefault(s => s.Strumento == StrumentazioneEnum.ExtensionCable);
                StrumentoMisurazione pal = Strumentazione?.FirstOrDefault(s => s.Strumento == StrumentazioneEnum.Windshield);
                StrumentoMisurazione ott = Strumentazione?.FirstOrDefault(s => s.Strumento == StrumentazioneEnum.FilterOctave);
                StrumentoMisurazione twe = Strumentazione?.FirstOrDefault(s => s.Strumento == StrumentazioneEnum.FilterThirdOctave);

                // GetFieldName is not defined in this class. An empty or null result skips the
                // switch, leaving result null.
                String search = GetFieldName(fieldName);
                if (!String.IsNullOrEmpty(search))
                {
                    switch (search)
                    {
                        // Uses the current date and culture at the time the field is resolved, not
                        // MeasurementsDate.
                        case FIELD_DATA_REPORT: result = DateTime.Now.ToLongDateString(); break;
                        case FIELD_CLASSETERR: result = ClasseTerritoriale; break;
                        case FIELD_CLASSETERRLIM: result = TabellaLimitiTerritoriali; break;
                        #region Strumentazione
                        case FIELD_MANIFACTURER_SOUNDLEVELMETER: result = fonometro?.Manifacturer ?? String.Empty; break;
                        case FIELD_MODEL_SOUNDLEVELMETER: result = fonometro?.Model ?? String.Empty; break;
                        case FIELD_SERIALNUMBER_SOUNDLEVELMETER: result = fonometro?.SerialNumber ?? String.Empty; break;
                        case FIELD_CALIBCERT_SOUNDLEVELMETER: result = fonometro?.CertificatoTaratura ?? String.Empty; break;
                        // With no meter, DateTime.MinValue is formatted with the current culture's
                        // short date pattern ("d"). That gives a visible date in year 1, not an
                        // empty string.
                        case FIELD_CALIBCERTDATE_SOUNDLEVELMETER: result = (fonometro?.DataCertificatoTaratura ?? DateTime.MinValue).ToString("d"); break;
                        case FIELD_MANIFACTURER_PREAMPLIFIER: result = audioCond?.Manifacturer ?? String.Empty; break;
                        case FIELD_MODEL_PREAMPLIFIER: result = audioCond?.Model ?? String.Empty; break;
                        case FIELD_SERIALNUMBER_PREAMPLIFIER: result = audioCond?.SerialNumber ?? String.Empty; break;
                            // The ?? chain only replaces null. A preamplifier whose certificate is
                            // an empty string yields that empty string rather than the meter's
                            // certificate.
                            case FIELD_CALIBCERT_PREAMPLIFIER: result = audioCond?.CertificatoTaratura ?? (fonometro?.CertificatoTaratura ?? String.Empty); break;
                        // The date falls back the same way: the preamplifier's date, then the
                        // meter's, then DateTime.MinValue, formatted as a short date.
                        case FIELD_CALIBCERTDATE_PREAMPLIFIER: result = (audioCond?.DataCertificatoTaratura ?? fonometro?.DataCertificatoTaratura ?? DateTime.MinValue).ToString("d"); break;
                        case FIELD_MANIFACTURER_MICROPHONE: result = microphone?.Manifacturer ?? String.Empty; break;
                        case FIELD_MODEL_MICROPHONE: result = microphone?.Model ?? String.Empty; break;
                        case FIELD_SERIALNUMBER_MICROPHONE: result = microphone?.SerialNumber ?? String.Empty; break;
                        // Microphone certificate and date follow the same chain as the
                        // preamplifier, falling back to the sound level meter.
                        case FIELD_CALIBCERT_MICROPHONE: result = microphone?.CertificatoTaratura ?? (fonometro?.CertificatoTaratura ?? String.Empty); break;
                        case FIELD_CALIBCERTDATE_MICROPHONE: result = (microphone?.DataCertificatoTaratura ?? fonometro?.DataCertificatoTaratura ?? DateTime.MinValue).ToString("d"); break;
                        case FIELD_MANIFACTURER_ACOUSTICCALIBRATOR: result = cal?.Manifacturer ?? String.Empty; break;
                        case FIELD_MODEL_ACOUSTICCALIBRATOR: result = cal?.Model ?? String.Empty; break;
                        case FIELD_SERIALNUMBER_ACOUSTICCALIBRATOR: result = cal?.SerialNumber ?? String.Empty; break;
                        // The acoustic calibrator also takes the meter's certificate and date when
                        // its own are missing.
                        case FIELD_CALIBCERT_ACOUSTICCALIBRATOR: result = cal?.CertificatoTaratura ?? (fonometro?.CertificatoTaratura ?? String.Empty); break;
                        case FIELD_CALIBCERTDATE_ACOUSTICCALIBRATOR: result = (cal?.DataCertificatoTaratura ?? fonometro?.DataCertificatoTaratura ?? DateTime.MinValue).ToString("d"); break;
                        case FIELD_MANIFACTURER_EXTENSIONCABLE: result = cavo?.Manifacturer ?? String.Empty; break;
                        case FIELD_MODEL_EXTENSIONCABLE: result = cavo?.Model ?? String.Empty; break;
                        case FIELD_SERIALNUMBER_EXTENSIONCABLE: result = cavo?.SerialNumber ?? String.Empty; break;
                        // Unlike most other instruments, the extension cable has no fallback to
                        // the meter. A missing cable gives an empty certificate and a MinValue
                        // date.
                        case FIELD_CALIBCERT_EXTENSIONCABLE: result = cavo?.CertificatoTaratura ?? String.Empty; break;
                        case FIELD_CALIBCERTDATE_EXTENSIONCABLE: result = (cavo?.DataCertificatoTaratura ?? DateTime.MinValue).ToString("d"); break;
                        case FIELD_MANIFACTURER_WINDSHIELD: result = pal?.Manifacturer ?? String.Empty; break;
                        case FIELD_MODEL_WINDSHIELD: result = pal?.Model ?? String.Empty; break;
                        case FIELD_SERIALNUMBER_WINDSHIELD: result = pal?.SerialNumber ?? String.Empty; break;
                        // The windshield certificate and date fall back to the meter, like the
                        // preamplifier.
                        case FIELD_CALIBCERT_WINDSHIELD: result = pal?.CertificatoTaratura ?? (fonometro?.CertificatoTaratura ?? String.Empty); break;
                        case FIELD_CALIBCERTDATE_WINDSHIELD: result = (pal?.DataCertificatoTaratura ?? fonometro?.DataCertificatoTaratura ?? DateTime.MinValue).ToString("d"); break;
                        // For the octave filter all five fields (manufacturer, model, serial,
                        // certificate, date) fall back to the sound level meter.
                        case FIELD_MANIFACTURER_OCTAVEFILTER: result = ott?.Manifacturer ?? (fonometro?.Manifacturer ?? String.Empty); break;
                        case FIELD_CALIBCERT_OCTAVEFILTER: result = ott?.CertificatoTaratura ?? (fonometro?.CertificatoTaratura ?? String.Empty); break;
                        case FIELD_CALIBCERTDATE_OCTAVEFILTER: result = (ott?.DataCertificatoTaratura ?? fonometro?.DataCertificatoTaratura ?? DateTime.MinValue).ToString("d"); break;
                        case FIELD_MODEL_OCTAVEFILTER: result = ott?.Model ?? (fonometro?.Model ?? String.Empty); break;
                        case FIELD_SERIALNUMBER_OCTAVEFILTER: result = ott?.SerialNumber ?? (fonometro?.SerialNumber ?? String.Empty); break;
                        // The third-octave filter falls back to the meter only for manufacturer,
                        // serial and model. Its certificate and date below have no fallback.
                        case FIELD_MANIFACTURER_TOCTAVEFILTER: result = twe?.Manifacturer ?? (fonometro?.Manifacturer ?? String.Empty); break;
                        case FIELD_SERIALNUMBER_TOCTAVEFILTER: result = twe?.SerialNumber ?? (fonometro?.SerialNumber ?? String.Empty); break;
                        case FIELD_MODEL_TOCTAVEFILTER: result = twe?.Model ?? (fonometro?.Model ?? String.Empty); break;
                        case FIELD_CALIBCERT_TOCTAVEFILTER: result = twe?.CertificatoTaratura ?? String.Empty; break;
                        case FIELD_CALIBCERTDATE_TOCTAVEFILTER: result = (twe?.DataCertificatoTaratura ?? DateTime.MinValue).ToString("d"); break;
                        #endregion
                        case FIELD_CLIENTE: result = Cliente; break;
                        case FIELD_ADDR_CLIENTE: result = IndirizzoCliente; break;
                        case FIELD_LOCALITA: result = Località; break;
                        // Returned as a boxed DateTime, not a formatted string. Formatting is left
                        // to whatever consumes the result, unlike the certificate dates above.
                        case FIELD_DATE_MEASUREMENTS: result = MeasurementsDate; break;
                        case FIELD_RESPONSABILE: result = Responsabile; break;
                        case FIELD_ADDR_RESPONSABILE: result = IndirizzoResponsabile; break;
                        case FIELD_CONTACTS_RESPONSABILE: result = ContattiResponsabile; break;
                        case FIELD_CERT_RESPONSABILE: result = CertificatoResponsabile; break;
                        case FIELD_OPERATORE: result = Sperimentatore; break;
                        // Temperature, pressure and humidity come back as boxed doubles,
                        // unformatted.
                        case FIELD_TEMPERATURA: result = Temperatura; break;
                        case FIELD_PRESSIONE: result = Pressione; break;
                        case FIELD_UMIDITA: result = Umidità; break;
                        // With no RegSensibilità, each of these four fields yields a boxed 0.0.
                        case FIELD_SENS_CORREZIONE: result = RegSensibilità?.Correzione ?? 0.0; break;
                        case FIELD_SENS_LIV_APP: result = RegSensibilità?.LivelloApplicato ?? 0.0; break;
                        case FIELD_MESSA_IN_PUNTO_PRIMA: result = RegSensibilità?.MessaInPuntoPrima ?? 0.0; break;
                        case FIELD_MESSA_IN_PUNTO_DOPO: result = RegSensibilità?.MessaInPuntoDopo ?? 0.0; break;
                        // The block markers resolve to empty text rather than being excluded, so
                        // they count as known fields with exclude left false.
                        case FIELD_BEGIN_ENVIRON_BLOCK: result = String.Empty; break;
                        case FIELD_END_ENVIRON_BLOCK: result = String.Empty; break;
                        case FIELD_NOTE: result = Note; break;
                        // These two cases return booleans, so the caller receives a boxed Boolean
                        // rather than text.
                        case FIELD_LOWFREQUENCY_ANALYSIS: result = LowFrequencyAnalysis; break;
                        case FIELD_HIGHFREQUENCY_ANALYSIS: result = HighFrequencyAnalysis; break;
                        // Only unknown mapped names reach here and set exclude; result stays null.
                        default: exclude = true; break;
                    }
                }
            }
            // May be null even for known fields when the matching string property was never set,
            // for example Cliente or Note.
            return result;
        }
    }
}
