/*
 * Wraps a single AnalisiStatisticaResult as a checkable, coloured entry. Changing IsChecked tells
 * the parent view model, by Id, to show or hide the statistic. FromSpectralAnalisi turns one
 * spectral descriptive result into one entry for each percentile, each identified by the id built
 * by GetIdPercentile.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsUtility;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace MiriLia.NsModules.ViewModel
{
    public class NsStatisticaView : ViewModelBase
    {
        #region Private Fields

        private TabProjectRisultatiVM _parentVM;

        /// <summary>
        /// Entries start checked, but the constructor does not call the parent, so nothing is shown
        /// just because an entry was created.
        /// </summary>
        private bool _isChecked = true;

        #endregion Private Fields

        #region Public Constructors

        public NsStatisticaView(AnalisiStatisticaResult src, TabProjectRisultatiVM parent)
        {
            Internal = src;
            _parentVM = parent;
        }

        #endregion Public Constructors

        #region Public Properties

        public AnalisiStatisticaResult Internal { get; private set; }

        

        public string Id
        {
            get
            {
                return Internal.Id;
            }

            set
            {
                Internal.Id = value;
            }
        }

        public string Name
        {
            get
            {
                return Internal.Name;
            }

            set
            {
                Internal.Name = value;
            }
        }

        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                _isChecked = value;
                // The parent is told on every set, even when the value has not changed.
                _parentVM?.ShowHideStatistica(Id, _isChecked);
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        public Color Color
        {
            // Only the first colour of the model's list is exposed, so the list must have at least
            // one element.
            get { return Internal.Color[0]; }
            set { Internal.Color[0] = value;
                OnPropertyChanged(nameof(Color));
            }
        }

        #endregion Public Properties

        internal static IEnumerable<NsStatisticaView> FromSpectralAnalisi(AnalisiStatisticaResult asr,TabProjectRisultatiVM parent)
        {
            List<NsStatisticaView> listNSR = new List<NsStatisticaView>();

            // A null result, or one of any other type, gives an empty list.
            if (asr != null && asr.Type == StatisticType.DESCRITTIVA_SPETTRALE)
            {
                for (int i = 0 ; i < asr.Parameters.Percentili.Count ; i++)
                {
                    double p = asr.Parameters.Percentili[i];
                    // Each percentile takes the style at the same index, with defaults of
                    // Color.Empty, opacity 255 and line weight 1 when a list is shorter. Reading
                    // parent.MainVM requires a non-null parent.
                    AnalisiStatisticaResult ris = new AnalisiStatisticaResult((int)DataType_v2.SINGOLO, parent.MainVM?.SelectedDocument?.Id)
                    {
                        Id = GetIdPercentile(asr.Id,p),
                        Name = $"{asr.Name} {p:N1}",
                        Color = new List<Color>() { asr.Color.Count>i?asr.Color[i]:Color.Empty },
                        DocumentId = asr.DocumentId,
                        Opacity = new List<int>(){ asr.Opacity.Count > i ? asr.Opacity[i] : 255 },
                        LineWeight = new List<int>(){ asr.LineWeight.Count>i?asr.LineWeight[i]:1 },
                    };

                    NsStatisticaView view = new NsStatisticaView(ris, parent);

                    listNSR.Add(view);
                }
            }

            return listNSR;
        }

        public static string GetIdPercentile(string id,double percentile)
        {
            // N1 formats with one decimal in the current culture. For example, id "S" and
            // percentile 95 give "S_95.0", and the entry name becomes "Name 95.0" with the same
            // formatting.
            return $"{id}_{percentile:N1}";
        }


    }
}
