/*
 * Holds the levels of one measurement document at one instant: six single-value levels for A and C
 * weighting with FAST, SLOW and LIN integration, plus up to three octave spectra. The constructor
 * fills them from the document's measures, loading each measure's time history on demand and
 * reading the sample at the timestamp. The row's Timestamp is stored on the document itself as
 * TimestampMax, so setting it changes the shared NsDocument. Spectre and GetSpectre pick one of
 * the three spectra by integration name, falling back to the Eq spectrum.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.ViewModel.Levels;
using MiriLia.NsUtility;
using System;
using System.Linq;

namespace MiriLia.NsModules.NsIsolation.ViewModel.EquipmentLevels
{
    public class NsLevelDocument : ViewModelBase
    {
        private AnalisiEquipmentVM _analisi;
        private double _lAFp;
        private double _lASp;
        private double _lAeq;
        private double _lCFp;
        private double _lCSp;
        private double _lCeq;
        private SpectreValue _spectreFast = new SpectreValue();
        private SpectreValue _spectreSlow = new SpectreValue();
        private SpectreValue _spectreEq = new SpectreValue();

        public NsLevelDocument(NsDocument doc, DateTime timestamp, AnalisiEquipmentVM analisi)
        {
            _analisi = analisi;
            Document = doc;
            // A minimum timestamp means no instant was given, so the document's stored
            // TimestampMax is used.
            Timestamp = timestamp == DateTime.MinValue ? doc.TimestampMax : timestamp;

            // Each call reads the Timestamp property afresh. If the first call has to pick a
            // fallback instant it writes it to Timestamp, so the following calls use that same
            // instant.
            LAFp = GetParameter(Timestamp, "A", "FAST");
            LASp = GetParameter(Timestamp, "A", "SLOW");
            LAeq = GetParameter(Timestamp, "A", "LIN", "INST");
            LCFp = GetParameter(Timestamp, "C", "FAST");
            LCSp = GetParameter(Timestamp, "C", "SLOW");
            LCeq = GetParameter(Timestamp, "C", "LIN", "INST");

            // Only the spectrum matching the octave measure's own integration is filled; the other
            // two keep their initial default-constructed SpectreValue.
            SetSpectre(Timestamp);
        }

        public double[] Bands
        {
            get
            {
                // Prefers the fast spectrum's bands, then falls back to slow, then Eq, then an
                // empty array, moving on whenever a Bands is null.
                return SpectreFast?.Bands ?? SpectreSlow.Bands ?? SpectreEq.Bands ?? [];
            }
        }

        public DateTime Timestamp
        {
            // Reads and writes the document's TimestampMax, so every row sharing this NsDocument
            // sees the same instant.
            get => Document.TimestampMax;
            set
            {
                Document.TimestampMax = value;
                OnPropertyChanged(nameof(Timestamp));
            }
        }
        public double LAFp
        {
            get => _lAFp; set
            {
                _lAFp = value;
                OnPropertyChanged(nameof(LAFp));
            }
        }
        public double LASp
        {
            get => _lASp; set
            {
                _lASp = value;
                OnPropertyChanged(nameof(LASp));
            }
        }
        public double LAeq
        {
            get => _lAeq; set
            {
                _lAeq = value;
                OnPropertyChanged(nameof(LAeq));
            }
        }
        public double LCFp
        {
            get => _lCFp; set
            {
                _lCFp = value;
                OnPropertyChanged(nameof(LCFp));
            }
        }
        public double LCSp
        {
            get => _lCSp; set
            {
                _lCSp = value;
                OnPropertyChanged(nameof(LCSp));
            }
        }
        public double LCeq
        {
            get => _lCeq; set
            {
                _lCeq = value;
                OnPropertyChanged(nameof(LCeq));
            }
        }

        public SpectreValue SpectreFast
        {
            get => _spectreFast; set
            {
                _spectreFast = value;
                OnPropertyChanged(nameof(SpectreFast));
            }
        }
        public SpectreValue SpectreSlow
        {
            get => _spectreSlow; set
            {
                _spectreSlow = value;
                OnPropertyChanged(nameof(SpectreSlow));
            }
        }
        public SpectreValue SpectreEq
        {
            get => _spectreEq; set
            {
                _spectreEq = value;
                OnPropertyChanged(nameof(SpectreEq));
            }
        }

        public SpectreValue Spectre
        {
            get
            {
                // The equipment's integration setting selects the spectrum; any value other than
                // FAST or SLOW gives the Eq spectrum.
                return _analisi.Equipment.Indexes.Integration switch
                {
                    "FAST" => SpectreFast,
                    "SLOW" => SpectreSlow,
                    _ => SpectreEq,
                };
            }
        }

        public NsDocument Document { get; set; }

        public void SetValues(NsLevelDocument src)
        {
            // Timestamp is assigned before Document, so src's instant is written to the document
            // this row held until now, and only then does the row take src's document. The spectra
            // are rebuilt as new SpectreValue objects from src's, and the analysis indexes are
            // reinitialised after every call.
            Timestamp = src.Timestamp;
            Document = src.Document;
            LAFp = src.LAFp;
            LASp = src.LASp;
            LAeq = src.LAeq;
            LCFp = src.LCFp;
            LCSp = src.LCSp;
            LCeq = src.LCeq;
            SpectreFast = new SpectreValue(src.SpectreFast, true, LevelsPlotEnum.None);
            SpectreSlow = new SpectreValue(src.SpectreSlow, true, LevelsPlotEnum.None);
            SpectreEq = new SpectreValue(src.SpectreEq, true, LevelsPlotEnum.None);

            _analisi.Index.InitIndexes();
        }

        /// <summary>
        /// Unknown weighting or integration names give 0.0.
        /// </summary>
        public double GetValue(string pond, string integration)
        {
            double res = 0.0;
            switch (pond)
            {
                case "A":
                    switch (integration)
                    {
                        case "FAST":
                            res = LAFp;
                            break;
                        case "SLOW":
                            res = LASp;
                            break;
                        case "LIN":
                            return LAeq;
                    }
                    break;
                case "C":
                    switch (integration)
                    {
                        case "FAST":
                            res = LCFp;
                            break;
                        case "SLOW":
                            res = LCSp;
                            break;
                        case "LIN":
                            res = LCeq;
                            break;
                    }
                    break;
            }

            return res;
        }

        private void SetSpectre(DateTime timestamp)
        {
            // Uses the first octave measure that the project's building accepts for equipment.
            // With no project or building nothing matches, and all spectra stay as they were.
            var m = Document.Misure.Where(m => m.Metadata is OctaveMeasureDoc omd && (_analisi.MainVM.CurrentProject?.Building?.IsCompatibleSpectreForEquipment(omd) ?? false)).FirstOrDefault();
            if (m != null)
            {
                // A missing or empty time history is fetched through TimeSerie before use.
                if ((m.MainTimeHistory == null) || (m.MainTimeHistory.Count == 0))
                {
                    m.MainTimeHistory = MiriLia.NsModules.Db.TimeSerie.GetTimeHistoryByDocId4(m.Id, m.Name, m.Metadata!.period, true);
                }
            }

            if (m?.MainTimeHistory?.Count > 0)
            {
                if (m.Metadata is OctaveMeasureDoc t) { 
                    // Unlike GetParameter, no fallback instant is tried: if the timestamp is not
                    // found, no spectrum is set.
                    int index = m.MainTimeHistory.IndexOf(timestamp, true);
                    if (index >= 0)
                    {
                        double[] valores = m.MainTimeHistory.Values[index];
                        // The measure's own integration decides which of the three spectra is
                        // filled, with anything but FAST or SLOW going to Eq.
                        if (t.integration == "FAST")
                        {
                            SpectreFast = new SpectreValue(t.bands.ToArray(), valores, SettoriDecadimento.SettoriTerzi, t);
                        }
                        else
                        if (t.integration == "SLOW")
                        {
                            SpectreSlow = new SpectreValue(t.bands.ToArray(), valores, SettoriDecadimento.SettoriTerzi, t);
                        }
                        else
                        {
                            SpectreEq = new SpectreValue(t.bands.ToArray(), valores, SettoriDecadimento.SettoriTerzi, t);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the first column of the sample at the timestamp, taken from the first measure
        /// with the given weighting and integration, and with the given type when one is passed.
        /// Returns 0.0 when there is no document, no matching measure, no samples or no usable
        /// index.
        /// </summary>
        double GetParameter(DateTime timestamp, string pond, string integration, string type = "")
        {
            double res = 0.0;
            if (Document != null)
            {
                var m = Document.Misure.Where(m => (m.Metadata.ponderation == pond) && (m.Metadata.integration == integration) && ((string.IsNullOrEmpty(type) || (m.Metadata.type == type)))).FirstOrDefault();
                if (m != null)
                {
                    if ((m.MainTimeHistory == null) || (m.MainTimeHistory.Count == 0))
                    {
                        m.MainTimeHistory = MiriLia.NsModules.Db.TimeSerie.GetTimeHistoryByDocId4(m.Id, m.Name, m.Metadata.period, false);
                    }
                }

                if (m?.MainTimeHistory?.Count > 0)
                {
                    // With no instant, the document's TimestampMax is used, or the middle sample
                    // when that is also unset. The choice is stored in Timestamp, and so on the
                    // document.
                    if (timestamp == DateTime.MinValue)
                    {
                        timestamp = Document.TimestampMax == DateTime.MinValue ? m.MainTimeHistory.Timestamps[m.MainTimeHistory.Timestamps.Length / 2] : Document.TimestampMax;
                        Timestamp = timestamp;
                    }

                    int index = m.MainTimeHistory.IndexOf(timestamp, true);
                    // When the instant is absent from this measure, the middle sample is used
                    // instead. Example: 7 timestamps give Length / 2 = 3, the fourth sample.
                    if (index < 0)
                    {
                        DateTime t = m.MainTimeHistory.Timestamps[m.MainTimeHistory.Timestamps.Length / 2];

                        index = m.MainTimeHistory.IndexOf(t, true);
                    }
                    if (index >= 0)
                    {
                        res = m.MainTimeHistory.Values[index][0];
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Same mapping as Spectre but for an explicit integration name; unknown names give the Eq
        /// spectrum.
        /// </summary>
        internal SpectreValue GetSpectre(string integration)
        {
            SpectreValue res;
            switch (integration)
            {
                case "FAST":
                    res = SpectreFast;
                    break;
                case "SLOW":
                    res = SpectreSlow;
                    break;
                default:
                    res = SpectreEq;
                    break;
            }

            return res;
        }
    }
}
