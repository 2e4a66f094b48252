/*
 * Turns one octave measure document into a read-only property view: a metadata string and a list
 * of label/value rows whose labels come from the resource strings. When the document has no
 * intervals, its time history is loaded and the whole interval becomes its only interval. That
 * interval is written back into omd.Intervalli. A null document, or any exception (which is
 * logged), leaves the defaults: an empty string and an empty list.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ViewModel;
using MiriLia.NsUtility;
using System;
using System.Collections.Generic;
using Telerik.Windows.Data;

namespace MiriLia.NsModules.NsIsolation.ViewModel
{
    public class MisuraPropVM : ViewModelBase
    {
        public MisuraPropVM(OctaveMeasureDoc omd)
        {
            try
            {
                if (omd != null)
                {
                    // A null or empty Intervalli is filled here, so the Intervalli[0] reads below
                    // always find an element.
                    if (omd.Intervalli == null || omd.Intervalli.Count == 0)
                    {
                        TimeHistory timeHist = TimeSerie.GetTimeHistoryByDocId4(omd.Id, omd.name, omd.period, true);
                        omd.Intervalli = new List<IntervalloDateTime>() { timeHist.InteroIntervallo };
                    }
                    // Only the first interval is used, both for the metadata string and for the
                    // plotted-interval row.
                    Proprietà = Misura.GetMetadataString(omd, omd.Intervalli[0]);
                    RadObservableCollection<KeyValuePair<string, string>> pList = new RadObservableCollection<KeyValuePair<string, string>>();
                    pList.Add(new KeyValuePair<string, string>(ResourceDictionaries.Utility.LoadString("ParametroLabel"), omd.name));
                    pList.Add(new KeyValuePair<string, string>(ResourceDictionaries.Utility.LoadString("UnitàDiMisuraLabel"), omd.unitOfMeasure));
                    pList.Add(new KeyValuePair<string, string>(ResourceDictionaries.Utility.LoadString("PonderazioneLabel"), omd.ponderation));
                    // The period is shown with one decimal, for example 1 becomes "1.0" and 0.125
                    // becomes "0.1".
                    pList.Add(new KeyValuePair<string, string>(ResourceDictionaries.Utility.LoadString("FrequenzaCampionamentoLabel"), omd.period.ToString("N1")));
                    pList.Add(new KeyValuePair<string, string>(ResourceDictionaries.Utility.LoadString("MeasureIntegrationLabel"), omd.integration));
                    // The list holds two rows under this label: this one with the text of
                    // spectreType, and a later one with "1/3" or "1/1" from Third.
                    pList.Add(new KeyValuePair<string, string>(ResourceDictionaries.Utility.LoadString("SpectreTypeLabel"), omd.spectreType));
                    pList.Add(new KeyValuePair<string, string>(ResourceDictionaries.Utility.LoadString("SpectreAverageTypeLabel"), omd.spectreAverageType));
                    pList.Add(new KeyValuePair<string, string>(ResourceDictionaries.Utility.LoadString("SpectreAverageWeight"), omd.spectreAverageWeight));
                    pList.Add(new KeyValuePair<string, string>(ResourceDictionaries.Utility.LoadString("MeasureClassLabel"), omd.classe));
                    pList.Add(new KeyValuePair<string, string>(ResourceDictionaries.Utility.LoadString("MeasureFormatLabel"), omd.format.ToString()));
                    pList.Add(new KeyValuePair<string, string>(ResourceDictionaries.Utility.LoadString("IntervalloTracciato"), omd.Intervalli[0].ToString()));
                    pList.Add(new KeyValuePair<string, string>(ResourceDictionaries.Utility.LoadString("SpectreTypeLabel"), omd.Third ? "1/3" : "1/1"));
                    pList.Add(new KeyValuePair<string, string>(ResourceDictionaries.Utility.LoadString("AuxiliaryPonderationLabel"), omd.auxiliaryPond));
                    // The finished list is set once, so a bound view gets a single change
                    // notification.
                    ProprietàList = pList;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Stays empty when the document is null or the constructor fails.
        /// </summary>
        private string _proprietà = string.Empty;
        public string Proprietà
        {
            get => _proprietà;
            set
            {
                _proprietà = value;
                OnPropertyChanged("Proprietà");
            }
        }

        private RadObservableCollection<KeyValuePair<string, string>> _proprietàList = new RadObservableCollection<KeyValuePair<string, string>>();
        public RadObservableCollection<KeyValuePair<string, string>> ProprietàList
        {
            get => _proprietàList;
            set
            {
                _proprietàList = value;
                OnPropertyChanged("ProprietàList");
            }
        }
    }
}
