/*
 * Wraps a measurement for the isolation module, tagging it at construction with a measure type and
 * source position taken from its document, and fills in its broadband level on demand.
 * CalculateLivelloBandaLarga is the entry point: when the stored level is missing or zero it uses
 * GetLeq for A-weighted Leq measurements when source analysis is available, or GetZGlobal for
 * octave measurements. Both helpers load the time history lazily when it is empty. Any exception
 * during the calculation is logged as a warning, and the level keeps whatever value it had before
 * the failing step.
 */
using MiriLia.NsUtility;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.NsIsolation.Support;
using MiriLia.NsModules.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Data;
using Telerik.Windows.Controls;
using System.Xml.Serialization;
using System.Diagnostics;
using Telerik.Windows.Controls.TreeView;
using System.Windows.Controls.Primitives;
using Telerik.Windows;

using Telerik.Windows.Controls.DragDrop;
using Telerik.Windows.Media.Imaging;
using Microsoft.Xaml.Behaviors;
using System.Windows.Threading;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra.Factorization;
using Nito.AsyncEx.Synchronous;
using MiriLia.NsAnalysisBase;
using System.Windows.Controls;
using ScottPlot;
using MiriLia.NsEnvironment;
using MiriLia.NsAnalysisBase.Misure;
using MiriLia.NsModules.NsIsolation.ViewModel.Levels;
using System.Windows;
using MiriLia.NsModules.NsIsolation.ViewModel.Reverberation;
using FastReport;

namespace MiriLia.NsModules.NsIsolation.Model
{
    [DebuggerDisplay("{Id}")]
    public class NsMisuraViewWithType : NsMisuraView
    {
        public MeasureType MeasureType { get; set; }
        /// <summary>
        /// Raises a change notification on every assignment; starts as true.
        /// </summary>
        public bool IsSelectable
        {
            set
            {
                _isSelectable = value;
                OnPropertyChanged(nameof(IsSelectable));
            }
            get => _isSelectable;
        }
        private bool _isSelectable = true;

        public string SourcePosition { get; set; } = string.Empty;

        /// <summary>
        /// The type stays NULL when the measurement has no document. The document's own type wins,
        /// and the metadata period is used only when the document's type is NULL. SourcePosition is
        /// filled only for octave metadata.
        /// </summary>
        public NsMisuraViewWithType(NsModules.Model.Misura misura, Action<string, bool> isCheckedAction)
            : base(misura, isCheckedAction, false)
        {
            var type = MeasureType.NULL;
            if (misura.Document != null)
            {
                Misura.Metadata.Document = misura.Document.GetDbDocument();
                if (misura.Metadata is OctaveMeasureDoc metadata)
                {
                    if (misura.Document.MeasureType != MeasureType.NULL)
                        type = misura.Document.MeasureType;
                    else
                        type = NoiseStudioConnection.GetMeasureType(metadata.period, type);
                    SourcePosition = misura.Document.SourcePositionRead;
                }
            }
            MeasureType = type;
        }

        

        public void CalculateLivelloBandaLarga()
        {
            log.Debug("Begin");

            try
            {
                // Zero counts as missing, so a stored 0 is recomputed on the next call.
                if (Misura.LivelloBandaLarga == null || Misura.LivelloBandaLarga == 0)
                {
                    // GetLeq needs AnalisiSorgenti for histories with more than one entry, so that
                    // branch also requires it to be non-null.
                    if (Analisi.AnalisiSorgenti != null && Misura.IsLeq() && Misura.Metadata.ponderation == "A")
                        Misura.LivelloBandaLarga = GetLeq();
                    else if (Misura.Metadata is OctaveMeasureDoc)
                        Misura.LivelloBandaLarga = GetZGlobal();
                }
            }
            catch (Exception ex) { log.Warn(ex); }

            log.Debug("End");

        }

        private double? GetZGlobal()
        {
            log.Debug("Begin");

            double? _result = null;

            if (Misura.Metadata is OctaveMeasureDoc metadata)
            {
                // Only AVG spectra produce a Z global; any other spectrum type returns null and
                // leaves the level unset.
                if (metadata.spectreType == "AVG")
                {
                    if (Misura.MainTimeHistory == null || Misura.MainTimeHistory.Count == 0)
                        Misura.LoadTimeHistory();

                    // Exactly one history entry is required; zero or several entries give null.
                    if (Misura.MainTimeHistory?.Count == 1)
                    {
                        // Computes the globals from the first entry's band levels with only Z
                        // weighting enabled, then keeps the Z value rounded to one decimal.
                        GlobaliPonderati globali = SpettriMedi.CalcolaGlobali(Misura.MainTimeHistory.Values.First().ToList(), metadata.bands, Configurator.Instance.Ponderazioni, new() { { "Z", true } }, new() { }, "Z", UnitàDiMisura.UnitarioNormalizzato, ScalaGrafica.Lineare, true);
                        if (globali?.Z != null)
                            _result = Math.Round(globali.Z, 1);
                    }
                }
            }

            
            log.Debug("End");

            return _result;
        }

        private double GetLeq()
        {
            log.Debug("Begin");

            // Stays 0 when no history can be loaded; because the caller treats 0 as missing, the
            // next call tries again.
            double result = 0;
            if (Misura.MainTimeHistory == null || Misura.MainTimeHistory.Count == 0)
                Misura.LoadTimeHistory();

            if (Misura.MainTimeHistory?.Count > 0)
            {
                // Several entries: Leq over the span from the first to the last timestamp, with 0
                // when LeqPond is absent, rounded to one decimal.
                if (Misura.MainTimeHistory.Count > 1)
                {
                    var value = Analisi.AnalisiSorgenti.GetLivelliPerIntervallo(new IntervalloDateTime(Misura.FirstTimeStamp, Misura.LastTimeStamp), Misura.MainTimeHistory).GetValueOrDefault(LivelliSorgente.LeqPond, 0d);
                    if (value is double data)
                        result = Precision.Round(data, 1);
                }
                else
                    result = Misura.MainTimeHistory.Values[0][0];
            }

            log.Debug("End");

            return result;
        }
    }
}
