/*
 * Wraps an AnalisiStatistica model object so a view can bind to it. The constructor stores the
 * model first and then pushes each supplied list into it, through properties that read and write
 * the model's own fields. IsChecked is the only state the wrapper keeps for itself. Clone hands
 * the copy work to the Copy helper.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsUtility;
using System;
using System.Collections.Generic;

namespace MiriLia.NsModules.ViewModel
{
    public class NsAnalisiStatisticaView : ViewModelBase,ICloneable
    {
        #region Private Fields

        private TabProjectRisultatiVM _parentVM;

        private bool _isChecked = false;

        #endregion Private Fields

        #region the Clone Implementation

        /// <summary>
        /// Creates and returns a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>The new object copy.</returns>
        public object Clone()
        {
            return this.Copy();
        }

        #endregion the Clone Implementation

        #region Public Constructors

        public NsAnalisiStatisticaView(AnalisiStatistica src, List<AnalisiStatisticaResult> distribuzione,
                                    List<AnalisiStatisticaResult> probCum, List<AnalisiStatisticaResult> perc, 
                                    List<AnalisiStatisticaResult> distribuzioneTemporali,AnalisiStatisticaResult spectralStatistics,
                                    string documentId,TabProjectRisultatiVM parentVM)
        {
            // Internal must be set before anything else, because every property assigned below
            // writes straight into it and would throw on a null model.
            Internal = src;

            _parentVM = parentVM;

            // A null, empty or whitespace id leaves the model's existing DocumentId unchanged.
            if (!string.IsNullOrWhiteSpace(documentId))
            {
                DocumentId = documentId;
            }

            // Null lists are skipped, so the model keeps any list it already holds instead of
            // having it replaced with null.
            if (distribuzione != null)
            {
                Distribuzione = distribuzione;
            }

            if(probCum != null)
            {
                ProbabilitàCumulativa = probCum;
            }

            if(perc != null)
            {
                CalcoloPercentili = perc;
            }

            if (distribuzioneTemporali != null)
            {
                DistribuzioniTemporali = distribuzioneTemporali;
            }

            // Unlike the lists, this is assigned with no null check, so passing null clears the
            // model's spectral result.
            SpectralStatistics = spectralStatistics;
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Every property below except IsChecked forwards to this object and raises no change
        /// notification, so edits made through the wrapper and edits made to the model are the same
        /// edits.
        /// </summary>
        public AnalisiStatistica Internal { get; private set; }

       

          public List<AnalisiStatisticaResult> Distribuzione
         {
            get { return Internal.Distribuzioni; }
            set { Internal.Distribuzioni = value; }
         }

          public List<AnalisiStatisticaResult> ProbabilitàCumulativa 
         {  
            get { return Internal.ProbabilitàCumulative; }
            set { Internal.ProbabilitàCumulative = value; }
         }

          public List<AnalisiStatisticaResult> CalcoloPercentili
         {
            get { return Internal.CalcoloPercentilii; }
            set { Internal.CalcoloPercentilii = value; }
         }

        public List<AnalisiStatisticaResult> DistribuzioniTemporali
        {
            get { return Internal.DistribuzioniTemporali; }
            set { Internal.DistribuzioniTemporali = value; }
        }

        public AnalisiStatisticaResult SpectralStatistics
        {
            get { return Internal.SpectralStatistics; }
            set { Internal.SpectralStatistics = value; }
        }

        public string Name
         {
            get { return Internal.Name; }
            set { Internal.Name = value; }
         }

          public string Description
         {
            get { return Internal.Description; }
            set { Internal.Description = value;}
         }

          public string DocumentId
         {
            get { return Internal.DocumentId; }
            set { Internal.DocumentId = value; }
         }

        /// <summary>
        /// This value lives on the view rather than the model, and it raises a notification on
        /// every set, even when the value does not change.
        /// </summary>
        public bool IsChecked
        {
            get 
            {
                return _isChecked;
            }
            set
            {
                _isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        public List<CursorStatistic> Cursors
        {
            get { return Internal.Cursors; }
            set { Internal.Cursors = value; }
        }

        /// <summary>
        /// Mirrors Name with no notification of its own, so a bound LocalName does not refresh when
        /// Name is changed.
        /// </summary>
        public string LocalName
        {
            get
            {
                return this.Name;
            }
        }

        #endregion Public Properties

    }
}
