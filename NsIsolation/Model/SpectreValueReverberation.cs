/*
 * Reverberation spectrum value that links to the reverberation table view model and to a paired
 * detail with the opposite attachment flag. Changing Active updates the table in several steps. It
 * switches the paired detail off when this value is activated, sets the measurement flag on the
 * source position, rebuilds the master rows for this Dinamica, recomputes aggregates and marks the
 * project changed. A re-entrancy flag keeps that update from re-entering the setter. SetPairDetail
 * links an attachment detail to its non-attachment twin in both directions, and GetPairDetail
 * finds that twin in a detail list.
 */
namespace MiriLia.NsModules.NsIsolation.Model
{
    using MiriLia.NsModules.Db;
    using MiriLia.NsModules.NsIsolation.ViewModel.Levels;
    using MiriLia.NsModules.NsIsolation.ViewModel.Reverberation;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// SpectreValue di riverbero
    /// </summary>
    public class SpectreValueReverberation : SpectreValue
    {
        /// <summary>
        /// Indica se è in corso la configurazione active
        /// </summary>
        private bool _setActive = false;

        /// <summary>
        /// Table Management
        /// </summary>
        private MiriLia.NsModules.NsIsolation.ViewModel.Reverberation.ReverbTableVM _tableReverberation;

        /// <summary>
        /// Takes Active from the measure document through the setter. TableReverberation is still
        /// null here, so SetActiveState skips the table update and only the base state changes.
        /// </summary>
        public SpectreValueReverberation(MiriLia.NsModules.Db.SettoriDecadimento dinamica, double[] bands, double[] arrayValues, string misuraName, MiriLia.NsModules.Db.OctaveMeasureDoc omd = null, string header = null)
            : base(dinamica, bands, arrayValues, misuraName, LevelsPlotEnum.ReverberationAverage, omd)
        {            
            this.Header = header ?? string.Empty;
            if (omd != null)
            {
                    this.Active = omd.Active;                
            }
        }

        /// <summary>
        /// Sets the backing _active directly, bypassing the setter, so no table or source-position
        /// update runs.
        /// </summary>
        public SpectreValueReverberation(MiriLia.NsModules.Db.SettoriDecadimento dinamica, double[] bands, double[] arrayValues, string misuraName, MiriLia.NsModules.Db.OctaveMeasureDoc omd, bool active, string header = null)
            : base(dinamica, bands, arrayValues, misuraName, LevelsPlotEnum.ReverberationAverage, omd)
        {
            this.Header = header ?? string.Empty;
            _active = active;
        }

        /// <summary>
        /// Attachment origin and the pair link are copied only from another
        /// SpectreValueReverberation. _active is copied without going through the setter, so
        /// building a row causes no table update.
        /// </summary>
        public SpectreValueReverberation(SpectreValue src, ReverbTableVM table, LevelsPlotEnum type, bool withValues = false, string? header = null)
            : base(src, withValues, type)
        {
            this.TableReverberation = table;
            if(src is SpectreValueReverberation srcReverb)
            {
                FromAttachment = srcReverb.FromAttachment;
                PairDetail = srcReverb.PairDetail;
            }
            _active = src.Active;
            // For Average, a header "[A]" becomes "A(avg)", and an empty or null header uses the
            // AverageDecayLabel resource. Detail keeps the header or falls back to
            // DetailDecayLabel. Globals ignores the header, and any other plot type gets an empty
            // header.
            this.Header = type switch
            {
                LevelsPlotEnum.ReverberationAverage => string.IsNullOrEmpty(header) ? ResourceDictionaries.Utility.LoadString("AverageDecayLabel") : header?.Replace("[", "")
                                                            .Replace("]", "") + "(avg)",
                LevelsPlotEnum.ReverberationDetail => header ?? ResourceDictionaries.Utility.LoadString("DetailDecayLabel"),
                LevelsPlotEnum.ReverberationGlobals => ResourceDictionaries.Utility.LoadString("GlobalDecayLabel"),
                _ => string.Empty
            };
        }        

        public override bool Active
        {
            get => _active;
            set
            {
                // Only an actual change propagates. While _setActive is true, any further set on
                // this instance is dropped rather than recursing through the table update.
                if (value != _active)
                {
                    if (!this._setActive)
                    {
                        this._setActive = true;
                        base.Active = value;
                        this.SetActiveState(value);
                        this._setActive = false;
                    }
                }
            }
        }

        /// <summary>
        /// Controlla lo stato del grafico del riverbero quando viene cambiata lo stato active
        /// </summary>
        /// <param name="value"></param>
        private void SetActiveState(bool value)
        {
            // Without an active partition, only the name lookup happens.
            string misuraName = GetMisuraName();
            if (this.TableReverberation?.MainVM?.PartitionAttiva != null)
            {
                var details = this.TableReverberation?.TableMaster?.FirstOrDefault(r => r.Dinamica == this.Dinamica)?.Details;
                var listDetails = new Dictionary<SettoriDecadimento, List<DinamicaSpectreValue>> { { this.Dinamica, details?.ToList() ?? new List<DinamicaSpectreValue>() } };
                var detailPair = GetPairDetail(details);
                // Activating this value switches its pair off, so the two are not both left
                // active. That nested assignment runs the pair's own setter and table update.
                if (detailPair != null && value)
                {
                    detailPair.Value.Active = !value;
                }
                // The measurement stays active on the source position while either member of the
                // pair is active. For example, deactivating this value while its pair is still
                // active passes true.
                bool active = value || (detailPair?.Value.Active ?? false);
                this.TableReverberation?.MainVM?.PartitionAttiva?.PosizioneSorgente?.SetMisuraActive(active, misuraName, 3); //typeMeasure = 3 - Riverbero!!!
                // Computed impulse rows for the same Dinamica go to SetMaster alongside the
                // measured details, and a missing row gives an empty list.
                var detailsCalcolati = new Dictionary<SettoriDecadimento, List<DinamicaSpectreValue>>
                {
                    { this.Dinamica, this.TableReverberation?.TableMasterCalcolatoImpulse.FirstOrDefault(r => r.Dinamica == this.Dinamica)?.Details?.ToList() ?? new List<DinamicaSpectreValue>() }
                };
                
                // The master rows are rebuilt first and aggregates recomputed afterwards, so the
                // totals reflect the new flags. The project is then marked Changed.
                this.TableReverberation?.SetMaster(this.TableReverberation.MainVM.PartitionAttiva?.PosizioneSorgente, listDetails, detailsCalcolati, true);
                this.TableReverberation?.AggiornaAggregate();
                if (this.TableReverberation?.MainVM.CurrentProject != null)
                {
                    this.TableReverberation.MainVM.CurrentProject.Status = NsUtility.ModifyStatus.Changed;
                }
            }
        }

        public MiriLia.NsModules.NsIsolation.ViewModel.Reverberation.ReverbTableVM TableReverberation {
             get
             {
                return this._tableReverberation;
             }
             set
            {
                this._tableReverberation = value;
                base.OnPropertyChanged("TableReverberation");
            }
        }

        private bool _fromAttachment;
        /// <summary>
        /// Pairing relies on this flag, since a pair always couples one value with true and one
        /// with false.
        /// </summary>
        public bool FromAttachment
        {
            get => _fromAttachment;
            set
            {
                _fromAttachment = value;
                OnPropertyChanged(nameof(FromAttachment));
            }
        }
        private DinamicaSpectreValue _pairDetail;
        public DinamicaSpectreValue PairDetail
        {
            // The getter is private, so other code reaches the twin through GetPairDetail.
            private get => _pairDetail;
            set
            {
                _pairDetail = value;
                OnPropertyChanged(nameof(PairDetail));
            }
        }
        public void SetPairDetail(DinamicaSpectreValue attachmentDetail, List<DinamicaSpectreValue> details)
        {

            // Only an attachment value is paired, and details must not be null in that case. The
            // target is the first non-attachment detail with the same MisuraName, and the link is
            // written in both directions, with the target pointing back at attachmentDetail.
            if (FromAttachment)
            {
                var detailTarget = details.FirstOrDefault(d => d.MisuraName == attachmentDetail.MisuraName &&
                                                    !d.Value.FromAttachment);
                if (detailTarget != null)
                {

                    this.PairDetail = detailTarget;
                    detailTarget.Value.PairDetail = attachmentDetail;
                }
            }
        }

        public DinamicaSpectreValue GetPairDetail(IEnumerable<DinamicaSpectreValue> details)
        {
            if(details == null) 
                return null;
            
            // Matches on the linked detail's MisuraName and the opposite FromAttachment flag. The
            // result is null for a null list or when nothing matches.
            return details.FirstOrDefault(dm => dm.MisuraName == PairDetail?.MisuraName && !(dm.Value.FromAttachment == FromAttachment));
        }
    }
}
