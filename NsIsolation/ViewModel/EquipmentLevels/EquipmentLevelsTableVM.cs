/*
 * Builds the table of level rows, one NsLevelDocument per available measurement document of the
 * equipment analysis, and the set of frequency columns shown for them. SetValues recomputes rows
 * for a timestamp, either all of them or only one document's. It updates existing rows in place
 * and then rebuilds Bands, whose setter calls UpdateColumns so the view can regenerate its
 * columns. Selection is matched by document name in both directions with the analysis. The
 * Get*Values methods turn the rows' spectra into per-frequency arrays with one entry per row.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.ViewModel.Levels;
using MiriLia.NsUtility;
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Data;

namespace MiriLia.NsModules.NsIsolation.ViewModel.EquipmentLevels
{
    public class EquipmentLevelsTableVM : ViewModelBase
    {
        private NsLevelDocument _misuraSelected = null;
        private string _header = string.Empty;
        private RadObservableCollection<NsLevelDocument> _misure = new RadObservableCollection<NsLevelDocument>();
        private Dictionary<double, BandWithName> _bands = new Dictionary<double, BandWithName>();

        /// <summary>
        /// The header is the path of the selected element only when that element is a
        /// BuildingEquipment; otherwise it stays empty.
        /// </summary>
        public EquipmentLevelsTableVM(AnalisiEquipmentVM analisi)
        {
            Analisi = analisi;

            if (analisi.MainVM.BuildingTree.ProjectVM.SelectedElement is BuildingEquipment e)
            {
                Header = e.GetPath();
            }
        }

        public string Header
        {
            get => _header; set
            {
                _header = value;
                OnPropertyChanged(nameof(Header));
            }
        }

        public AnalisiEquipmentVM Analisi { get; set; }

        public RadObservableCollection<NsLevelDocument> Misure
        {
            get => _misure; set
            {
                _misure = value;
                OnPropertyChanged(nameof(Misure));
            }
        }
        public NsLevelDocument MisuraSelected
        {
            get => _misuraSelected; set
            {
                // Null and unchanged selections are ignored, so a failed lookup in SelectMisura
                // keeps the current row. The analysis gets the available measure with the same
                // name, or null when none matches.
                if ((value != null) && (_misuraSelected != value))
                {
                    _misuraSelected = value;
                    OnPropertyChanged(nameof(MisuraSelected));

                    Analisi.MisuraSelected = Analisi.MisureDisponibili.FirstOrDefault(m => m.Name == _misuraSelected?.Document?.Name);
                }
            }
        }

        /// <summary>
        /// Replacing the dictionary notifies listeners and then calls UpdateColumns, if set, so
        /// columns are rebuilt only after the new bands are in place.
        /// </summary>
        public Dictionary<double, BandWithName> Bands
        {
            get => _bands; set
            {
                _bands = value;
                OnPropertyChanged(nameof(Bands));
                UpdateColumns?.Invoke(this);
            }
        }

        /// <summary>
        /// With no doc, all rows are cleared and rebuilt; with a doc, only the row whose document
        /// has the same name is recomputed and the others keep their values. Rows are matched to
        /// project documents and to each other by name.
        /// </summary>
        public void SetValues(DateTime timestamp, Document doc = null)
        {
            if (doc == null)
            {
                Misure.Clear();
            }

            List<double> frequencies = new List<double>();
            foreach (var doc2 in Analisi.MisureDisponibili)
            {
                if (doc == null || doc2.Name == doc.Name)
                {
                    var doc3 = Analisi.MainVM.CurrentProject?.NsDocs.FirstOrDefault(d => d.Name == doc2.Name);
                    if (doc3 != null)
                    {
                        var docLevel = new NsLevelDocument(doc3, timestamp, Analisi);

                        // Except yields distinct values not yet collected, so frequencies never
                        // holds a duplicate and the ToDictionary below cannot meet a repeated key.
                        var bands = docLevel.Bands.Except(frequencies);
                        frequencies.AddRange(bands);

                        var levelDoc = Misure.FirstOrDefault(d => d.Document?.Name == docLevel.Document?.Name);
                        if (docLevel.Document != null)
                        {
                            // An existing row is overwritten in place rather than replaced, so
                            // objects bound to it stay the same.
                            if (levelDoc != null)
                            {
                                levelDoc.SetValues(docLevel);
                            }
                            else
                            {
                                Misure.Add(docLevel);
                            }
                        }
                    }
                }
            }

            OnPropertyChanged(nameof(Misure));

            // Bands of rows not recomputed in this call are merged too, so a single-document
            // update keeps the full column set. Example: rows with bands {125, 250} and {250,
            // 500}, FirstBand 125 and LastBand 250, give the sorted keys 125 and 250.
            frequencies.AddRange(Misure.SelectMany(m => m.Bands).Except(frequencies).ToList());

            frequencies = frequencies.Where(b => Analisi.FirstBand <= b && b <= Analisi.LastBand).ToList();
            frequencies.Sort();
            Bands = frequencies.ToDictionary(b => b, b => new BandWithName(b));
        }

        /// <summary>
        /// Rebuilds every row at DateTime.MinValue, which makes each row use its document's
        /// TimestampMax; Bands is left unchanged.
        /// </summary>
        public void InitTable()
        {
            Misure.Clear();

            foreach (var doc in Analisi.MisureDisponibili)
            {
                var doc3 = Analisi.MainVM.CurrentProject?.NsDocs.FirstOrDefault(d => d.Name == doc.Name);
                if (doc3 != null)
                {
                    var docLevel = new NsLevelDocument(doc3, DateTime.MinValue, Analisi);
                    if (docLevel.Document != null)
                    {
                        Misure.Add(docLevel);
                    }
                }
            }
        }

        internal void SelectMisura(Document misuraSelected)
        {
            if (misuraSelected != null)
            {
                MisuraSelected = Misure.FirstOrDefault(m => m.Document?.Name == misuraSelected.Name);
            }
        }

        /// <summary>
        /// Uses the document's bands inside the analysis range. A null document leaves the columns
        /// unchanged, and a band listed twice would make ToDictionary throw.
        /// </summary>
        internal void SetBands(OctaveMeasureDoc omd)
        {
            if (omd != null)
            {
                Bands = omd.bands.Where(b => Analisi.FirstBand <= b && b <= Analisi.LastBand).ToDictionary(b => b, b => new BandWithName(b));
            }
        }

        /// <summary>
        /// Only rows whose fast spectrum has values take part, and with none the result is null
        /// rather than empty. Frequencies come from the first such row and are limited to the
        /// analysis range. Each array holds one value per qualifying row in table order, with the
        /// default value where a row lacks that band. Example: two rows with values 41 and 38 at
        /// band 250 give the entry 250 → [41, 38].
        /// </summary>
        internal Dictionary<double, double[]> GetFastValues()
        {
            var lnd = Misure.Where(m => m.SpectreFast?.Values.Count > 0);
            Dictionary<double, double[]> res = null;
            if ((lnd != null) && (lnd.Count() > 0))
            {
                res = new Dictionary<double, double[]>();
                foreach (var frequency in lnd.First().SpectreFast.Bands)
                {
                    if ((frequency >= Analisi.FirstBand) && (frequency <= Analisi.LastBand))
                    {
                        List<double> values = new List<double>();
                        foreach (var ld in lnd)
                        {
                            if (ld.SpectreFast != null)
                            {
                                values.Add(ld.SpectreFast.Values.GetValueOrDefault(frequency));
                            }
                        }
                        if (values.Count > 0)
                        {
                            res.Add(frequency, values.ToArray());
                        }
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Works like GetFastValues, except that any row with a non-null slow spectrum takes part,
        /// even one whose values are empty.
        /// </summary>
        internal Dictionary<double, double[]> GetSlowValues()
        {
            var lnd = Misure.Where(m => m.SpectreSlow != null);
            Dictionary<double, double[]> res = null;
            if ((lnd != null) && (lnd.Count() > 0))
            {
                res = new Dictionary<double, double[]>();
                foreach (var frequency in lnd.First().SpectreSlow.Bands)
                {
                    if ((frequency >= Analisi.FirstBand) && (frequency <= Analisi.LastBand))
                    {
                        List<double> values = new List<double>();
                        foreach (var ld in lnd)
                        {
                            if (ld.SpectreSlow != null)
                            {
                                values.Add(ld.SpectreSlow.Values.GetValueOrDefault(frequency));
                            }
                        }
                        if (values.Count > 0)
                        {
                            res.Add(frequency, values.ToArray());
                        }
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Same scheme for the Eq spectrum, again selecting rows by a non-null spectrum rather than
        /// by having values.
        /// </summary>
        internal Dictionary<double, double[]> GetEqValues()
        {
            var lnd = Misure.Where(m => m.SpectreEq != null);
            Dictionary<double, double[]> res = null;
            if ((lnd != null) && (lnd.Count() > 0))
            {
                res = new Dictionary<double, double[]>();
                foreach (var frequency in lnd.First().SpectreEq.Bands)
                {
                    if ((frequency >= Analisi.FirstBand) && (frequency <= Analisi.LastBand))
                    {
                        List<double> values = new List<double>();
                        foreach (var ld in lnd)
                        {
                            if (ld.SpectreEq != null)
                            {
                                values.Add(ld.SpectreEq.Values.GetValueOrDefault(frequency));
                            }
                        }
                        if (values.Count > 0)
                        {
                            res.Add(frequency, values.ToArray());
                        }
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Called by the Bands setter with this table; may be left null.
        /// </summary>
        public Action<EquipmentLevelsTableVM> UpdateColumns { get; set; }
    }
}
