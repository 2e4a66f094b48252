/*
 * Computes noise indexes for a building equipment from measured levels, background levels and
 * reverberation times, and stores them on the equipment's Indexes. InitIndexes is the entry point
 * and runs once from the constructor. It checks its preconditions, loads background data if it is
 * missing, fills the overall A and C weighted maxima for SLOW, FAST and LIN integration through
 * GetLevels, then fills the per-band spectra through SetSpectreIndexes. GetLevels switches on the
 * engineering flag between per-band level columns and a single overall value per measurement.
 * After a full run the index table and the report are refreshed and the project is marked unsaved.
 */
using MiriLia.NsIsolation.Model.Analysis;
using MiriLia.NsIsolation.ViewModel.EquipmentIndexes;
using MiriLia.NsIsolation.ViewModel.ReverberationFile;
using MiriLia.NsModules.NsIsolation.Model;
using MiriLia.NsModules.NsIsolation.Model.Analysis;
using MiriLia.NsUtility;
using MathNet.Numerics;
using System.Collections.Generic;
using System.Linq;


namespace MiriLia.NsModules.NsIsolation.ViewModel.EquipmentIndexes
{
    using Model = MiriLia.NsModules.Model;
    using static MiriLia.NsModules.Model.Analisi;
    public class EquipmentIndexAnalisiVM : MainVMPartBase
    {
        #region Fields
        /// <summary>
        /// Supplies the reverberation table, the background data, the level table, the index table
        /// and the main view model for every computation.
        /// </summary>
        private AnalisiEquipmentVM _analisi;
        /// <summary>
        /// Receives every computed value in Indexes; its R1.Volume feeds each _n value.
        /// </summary>
        BuildingEquipment? _equipment;
        #endregion

        #region Constructors
        public EquipmentIndexAnalisiVM(AnalisiEquipmentVM analisi, BuildingEquipment impiantoAttivo) : base(analisi.MainVM)
        {
            _analisi = analisi;
            _equipment = impiantoAttivo;
            // Created before InitIndexes runs, so the table exists even when the preconditions
            // below fail.
            Table = new EquipmentIndexesTableVM(analisi);
            InitIndexes();
        }
        #endregion

        #region Public Properties
        public EquipmentIndexesTableVM Table { get; set; }
        #endregion

        #region Methods

        public void InitIndexes()
        {
            // The standard name comes from the current project's building. A missing project or
            // building gives null, which fails the check below and skips all computation.
            var normativa = _analisi.MainVM.CurrentProject?.Building?.NormativaEquipmentName;
            // Requires the static equipment analysis, an equipment reverberation table, a positive
            // volume and a non-empty standard name. Otherwise Indexes keep whatever they held
            // before.
            if (Model.Analisi.AnalisiEquipment != null
                && (_analisi.Reverberation.TableEquipment is not null && _equipment.R1.Volume > 0 && !string.IsNullOrEmpty(normativa)))
            {
                // Background data is loaded only when it is absent or empty. If loading still
                // yields nothing, the check that follows stops the computation.
                if (_analisi.Fondo is null || _analisi.Fondo.Count == 0)
                {
                    _analisi.LoadFondo();
                }
                if (_analisi.Fondo?.Count > 0)
                {
                    var usingEngineering = _analisi.MainVM.UsingNormativaEquipmentEng;

                    // The engineering flag and the A and C weighting curves are stored in static
                    // members of the equipment analysis before any index below is computed.
                    Model.Analisi.AnalisiEquipment.EngineeringMethod = usingEngineering;
                    AnalisiEquipment.PonderazioneA = Configurator.Instance.Ponderazioni["A"].Curve;
                    AnalisiEquipment.PonderazioneC = Configurator.Instance.Ponderazioni["C"].Curve;

                    // Both dictionaries are keyed by band. fondo holds an array per band, and
                    // reverb holds one value per band for the chosen standard.
                    Dictionary<double, double[]> fondo = _analisi.Equipment.GetFondo(_analisi.Fondo);
                    Dictionary<double, double> reverb = _analisi.Reverberation.TableEquipment.GetReverberationForNormalize(normativa);

                    // At least three reverberation bands are needed. With fewer, nothing is reset,
                    // recomputed or refreshed, and the project status is unchanged.
                    if (reverb.Count >= 3)
                    {
                        // Reset happens before any group is filled, so a group skipped below stays
                        // in its reset state instead of keeping values from an earlier run.
                        _equipment.Indexes.Reset();

                        // Each of the six blocks fetches levels for one weighting and integration,
                        // then writes max, _nT and _n only when the first band holds at least
                        // three measurement values. For example, with two measurements GetLevels
                        // returns an empty dictionary and the block is skipped.
                        var misure = GetLevels("A", "SLOW", usingEngineering);
                        if (misure.Count > 0)
                        {
                            if (misure.FirstOrDefault().Value.Length >= 3)
                            {
                                // max uses the levels and the background only; _nT also uses
                                // reverberation; _n additionally uses the volume.
                                _equipment.Indexes.LASmax = Model.Analisi.AnalisiEquipment.LASmax(misure, fondo);
                                _equipment.Indexes.LASmax_nT = Model.Analisi.AnalisiEquipment.LASmax_nT(misure, fondo, reverb);
                                _equipment.Indexes.LASmax_n = Model.Analisi.AnalisiEquipment.LASmax_n(misure, fondo, reverb, _equipment.R1.Volume);
                            }
                        }
                        misure = GetLevels("A", "FAST", usingEngineering);
                        if (misure.Count > 0)
                        {
                            if (misure.FirstOrDefault().Value.Length >= 3)
                            {
                                _equipment.Indexes.LAFmax = Model.Analisi.AnalisiEquipment.LAFmax(misure, fondo);
                                _equipment.Indexes.LAFmax_nT = Model.Analisi.AnalisiEquipment.LAFmax_nT(misure, fondo, reverb);
                                _equipment.Indexes.LAFmax_n = Model.Analisi.AnalisiEquipment.LAFmax_n(misure, fondo, reverb, _equipment.R1.Volume);
                            }
                        }
                        // LIN integration feeds the eq maxima.
                        misure = GetLevels("A", "LIN", usingEngineering);
                        if (misure.Count > 0)
                        {
                            if (misure.FirstOrDefault().Value.Length >= 3)
                            {
                                _equipment.Indexes.LAeqmax = Model.Analisi.AnalisiEquipment.LAeqmax(misure, fondo);
                                _equipment.Indexes.LAeqmax_nT = Model.Analisi.AnalisiEquipment.LAeqmax_nT(misure, fondo, reverb);
                                _equipment.Indexes.LAeqmax_n = Model.Analisi.AnalisiEquipment.LAeqmax_n(misure, fondo, reverb, _equipment.R1.Volume);
                            }
                        }

                        // The same three integrations are repeated with C weighting.
                        misure = GetLevels("C", "SLOW", usingEngineering);
                        if (misure.Count > 0)
                        {
                            if (misure.FirstOrDefault().Value.Length >= 3)
                            {
                                _equipment.Indexes.LCSmax = Model.Analisi.AnalisiEquipment.LCSmax(misure, fondo);
                                _equipment.Indexes.LCSmax_nT = Model.Analisi.AnalisiEquipment.LCSmax_nT(misure, fondo, reverb);
                                _equipment.Indexes.LCSmax_n = Model.Analisi.AnalisiEquipment.LCSmax_n(misure, fondo, reverb, _equipment.R1.Volume);
                            }
                        }
                        misure = GetLevels("C", "FAST", usingEngineering);
                        if (misure.Count > 0)
                        {
                            if (misure.FirstOrDefault().Value.Length >= 3)
                            {
                                _equipment.Indexes.LCFmax = Model.Analisi.AnalisiEquipment.LCFmax(misure, fondo);
                                _equipment.Indexes.LCFmax_nT = Model.Analisi.AnalisiEquipment.LCFmax_nT(misure, fondo, reverb);
                                _equipment.Indexes.LCFmax_n = Model.Analisi.AnalisiEquipment.LCFmax_n(misure, fondo, reverb, _equipment.R1.Volume);
                            }
                        }
                        misure = GetLevels("C", "LIN", usingEngineering);
                        if (misure.Count > 0)
                        {
                            if (misure.FirstOrDefault().Value.Length >= 3)
                            {
                                _equipment.Indexes.LCeqmax = Model.Analisi.AnalisiEquipment.LCeqmax(misure, fondo);
                                _equipment.Indexes.LCeqmax_nT = Model.Analisi.AnalisiEquipment.LCeqmax_nT(misure, fondo, reverb);
                                _equipment.Indexes.LCeqmax_n = Model.Analisi.AnalisiEquipment.LCeqmax_n(misure, fondo, reverb, _equipment.R1.Volume);
                            }
                        }

                        // spectral indexes:
                        Dictionary<double, double[]> spectreF = _analisi.Levels.Table.GetFastValues();
                        // The spectra come straight from the level table regardless of the
                        // engineering flag, with one array of measurement values per band.
                        Dictionary<double, double[]> spectreS = _analisi.Levels.Table.GetSlowValues();
                        Dictionary<double, double[]> spectreEq = _analisi.Levels.Table.GetEqValues();

                        SetSpectreIndexes(normativa, spectreF, spectreS, spectreEq, reverb);

                        // The index table and the report are refreshed only after every index is
                        // written; then the project is flagged unsaved so the change is not lost
                        // silently.
                        _analisi.Index.Table.InitTable();
                        _analisi.MainVM.ProjectVM.Report.RefreshIndexes();
                        if (_analisi.MainVM.CurrentProject != null)
                        {
                            _analisi.MainVM.CurrentProject.Status = ModifyStatus.Unsaved;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the FAST, SLOW and eq spectra, but only when the standard name contains 16032 and
        /// the static analysis exists. Each band's measurement values are averaged. The plain
        /// spectrum rounds that mean to one decimal, while _nT and _n use the unrounded mean with
        /// the band's reverberation, plus the volume for _n. For example, values 50, 52 and 54 give
        /// 52.0 in the plain spectrum.
        /// </summary>
        public void SetSpectreIndexes(string norm, Dictionary<double, double[]> spectreF, Dictionary<double, double[]> spectreS, Dictionary<double, double[]> spectreEq, Dictionary<double, double> reverb)
        {
            #region Equipment
            // norm must not be null; InitIndexes passes it only after its non-empty check.
            if (norm.Contains("16032") && Model.Analisi.AnalisiEquipment != null)
            {

                //Fast
                if (spectreF?.Count > 0)
                {
                    // The plain spectrum is replaced as a whole, while _nT and _n are cleared and
                    // refilled, so no band from an earlier run remains.
                    _equipment.Indexes.SpectreFast = spectreF.ToDictionary(v => v.Key, v => Precision.Round(v.Value.Average(), 1));

                    _equipment.Indexes.SpectreFast_nT.Clear();
                    _equipment.Indexes.SpectreFast_n.Clear();

                    foreach (var f in spectreF.Keys)
                    {
                        if (reverb.ContainsKey(f))
                        {
                            var val = AnalisiEquipment.StdAvgSpl(spectreF[f].Average(), reverb[f]);
                            // Add cannot meet a duplicate band, because the keys come from a
                            // dictionary and the target was cleared above.
                            _equipment.Indexes.SpectreFast_nT.Add(f, val);

                            val = AnalisiEquipment.NormAvgSpl(spectreF[f].Average(), reverb[f], _equipment.R1.Volume);
                            _equipment.Indexes.SpectreFast_n.Add(f, val);
                        }
                        else
                        {
                            // A band with no reverberation value gets NaN in both normalized
                            // spectra instead of being dropped, so all three spectra share the
                            // same bands.
                            _equipment.Indexes.SpectreFast_n.Add(f, double.NaN);
                            _equipment.Indexes.SpectreFast_nT.Add(f, double.NaN);
                        }
                    }
                }

                //Slow
                if (spectreS?.Count > 0)
                {
                    // Same procedure for slow levels.
                    _equipment.Indexes.SpectreSlow = spectreS.ToDictionary(v => v.Key, v => Precision.Round(v.Value.Average(), 1));

                    _equipment.Indexes.SpectreSlow_nT.Clear();
                    _equipment.Indexes.SpectreSlow_n.Clear();

                    foreach (var f in spectreS.Keys)
                    {
                        if (reverb.ContainsKey(f))
                        {
                            var val = AnalisiEquipment.StdAvgSpl(spectreS[f].Average(), reverb[f]);
                            _equipment.Indexes.SpectreSlow_nT.Add(f, val);

                            val = AnalisiEquipment.NormAvgSpl(spectreS[f].Average(), reverb[f], _equipment.R1.Volume);
                            _equipment.Indexes.SpectreSlow_n.Add(f, val);
                        }
                        else
                        {
                            _equipment.Indexes.SpectreSlow_n.Add(f, double.NaN);
                            _equipment.Indexes.SpectreSlow_nT.Add(f, double.NaN);
                        }
                    }
                }

                //Eq Time
                if (spectreEq?.Count > 0)
                {
                    // Same procedure for equivalent levels.
                    _equipment.Indexes.SpectreEq = spectreEq.ToDictionary(v => v.Key, v => Precision.Round(v.Value.Average(), 1));

                    _equipment.Indexes.SpectreEq_nT.Clear();
                    _equipment.Indexes.SpectreEq_n.Clear();

                    foreach (var f in spectreEq.Keys)
                    {
                        if (reverb.ContainsKey(f))
                        {
                            var val = AnalisiEquipment.StdAvgSpl(spectreEq[f].Average(), reverb[f]);
                            _equipment.Indexes.SpectreEq_nT.Add(f, val);
                            val = AnalisiEquipment.NormAvgSpl(spectreEq[f].Average(), reverb[f], _equipment.R1.Volume);
                            _equipment.Indexes.SpectreEq_n.Add(f, val);
                        }
                        else
                        {
                            _equipment.Indexes.SpectreEq_n.Add(f, double.NaN);
                            _equipment.Indexes.SpectreEq_nT.Add(f, double.NaN);
                        }
                    }
                }
            }

            #endregion

        }

        /// <summary>
        /// The engineering method returns per-band levels; otherwise the survey method returns one
        /// overall level per measurement under key 0. Both return an empty dictionary when there
        /// are fewer than three measurements.
        /// </summary>
        private Dictionary<double, double[]> GetLevels(string pond, string integration, bool usingEngineering)
        {
            if (!usingEngineering)
            {
                return GetLevelsSurvey(pond, integration);
            }
            return GetLevelsEngineering(pond, integration);
        }


        /// <summary>
        /// Builds a band-to-array map in which position j is measurement j. A slot stays 0 when
        /// that measurement has no value for the band. For example, three measurements where only
        /// the second has band 125 give [0, v, 0].
        /// </summary>
        private Dictionary<double, double[]> GetLevelsEngineering(string pond, string integration)
        {
            Dictionary<double, double[]> res = new Dictionary<double, double[]>();
            if (_analisi.Levels.Table.Misure.Count >= 3)
            {
                for (int j = 0; j < _analisi.Levels.Table.Misure.Count; j++)
                {
                    var m = _analisi.Levels.Table.Misure[j];
                    var spectreV = m.GetSpectre(integration);

                    if (spectreV?.Values.Count > 0)
                    {
                        foreach (var f in spectreV.Bands)
                        {
                            if (!res.ContainsKey(f))
                            {
                                res.Add(f, new double[_analisi.Levels.Table.Misure.Count]);
                            }
                            res[f][j] = spectreV.Values[f];
                        }
                    }
                }
            }

            return res;
        }
        /// <summary>
        /// Builds one row under key 0 holding each measurement's overall value for the given
        /// weighting and integration. For example, three measurements give {0: [v0, v1, v2]}.
        /// </summary>
        private Dictionary<double, double[]> GetLevelsSurvey(string pond, string integration)
        {
            Dictionary<double, double[]> res = new Dictionary<double, double[]>();
            if (_analisi.Levels.Table.Misure.Count >= 3)
            {
                res.Add(0, new double[_analisi.Levels.Table.Misure.Count]);
                for (int j = 0; j < _analisi.Levels.Table.Misure.Count; j++)
                {
                    var m = _analisi.Levels.Table.Misure[j];
                    res[0][j] = m.GetValue(pond, integration);
                }
            }
            return res;
        }


        #endregion
    }


}
