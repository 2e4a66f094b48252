/*
 * Adapts the shared axis-settings view model to the isolation screen, which it reaches by casting
 * the stored main view model to IsolationMainVM. The selected measure counts as a histogram when
 * its metadata is an OctaveMeasureDoc. In that case, default axis values come from the active
 * plot's spectral histogram; otherwise, default amplitude comes from the active plot itself. Reset
 * commands take amplitude bounds from that histogram's Y range, frequency bounds from the
 * available list, and the time span from the selected measure.
 */
using System;
using global::System.Collections.Generic;
using global::System.Linq;
using global::System.Windows;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.ViewModel;

namespace MiriLia.NsModules.NsIsolation.ViewModel;

public class IsolationAxisSettingsVM : MiriLia.NsModules.ViewModel.AxisSettingsVM
{
    /// <summary>
    /// Null whenever the main view model is not an IsolationMainVM, which turns every member below
    /// that reads it into a no-op or null result.
    /// </summary>
    private IsolationMainVM? _isolationMainVM 
    {
        get
        {
            return _mainVM as IsolationMainVM;
        }
    }
    
    protected override bool _isHistogram
    {
        get
        {
            return _isolationMainVM?.MisuraSelected?.Metadata  is OctaveMeasureDoc;
        }
    }
    


    public IsolationAxisSettingsVM(IsolationMainVM mainVM, SetAxisScaleParameter par) : base(mainVM, par)
    {

    }

    public override bool FromHistogram
    {
        get => false;
        // Whatever is assigned, the base value is set to false.
        set => base.FromHistogram = false;
    }
    
    protected override void ResetAmplitudeCommand_Execute(object? obj)
    {
        var minmax = _isolationMainVM?.ActivePlot?.SpectralHistogramVM?.ScottPlott?.GetMinMaxY();
        // If any link in the chain is null, the amplitude range stays as it was.
        if (minmax != null)
        {
            RangeAmplitude.Start = minmax.Value.Item1;
            RangeAmplitude.End = minmax.Value.Item2;
            OnPropertyChanged(nameof(RangeAmplitudeStart));
        }
    }

    protected override IPlotterHistogram? GetHistogramPlot()
    {
        return _isolationMainVM?.ActivePlot?.SpectralHistogramVM.ScottPlott as IPlotterHistogram;
    }

    protected override void SetDefaultFrequency()
    {
        if(_isHistogram)
        {
            IPlotterHistogram? plot = GetHistogramPlot();
            SetDefaultFrequencyPlotter(plot);
        }            
    }

    protected override void ResetFrequencyCommand_Execute(object? obj)
    {
        // On an empty list both ends take the element type's default value.
        FrequenzaSelezionataStart = FrequenzeDisponibili.FirstOrDefault();
        FrequenzaSelezionataEnd = FrequenzeDisponibili.LastOrDefault();
    }

    protected override void SetDefaultAmplitude()
    {
        if(_isHistogram)
        {
            IPlotterHistogram? plot = GetHistogramPlot();
            SetDefaultAmplitudePlotter(plot);
        }
        else
        {
            var plot = _isolationMainVM?.ActivePlot?.ScottPlott;
            if (plot != null)
            {
                SetDefaultAmplitudePlotter(plot);
            }
            
        }
    }



    protected override TimeSpan GetSizeTempo(MainWindowViewModel mainVM)
    {
        // The duration is last minus first timestamp; with no selected measure both sides are
        // DateTime.MinValue, so the result is TimeSpan.Zero.
        _sizeTimeMeasure = (MainVM?.MisuraSelected?.LastTimeStamp ?? DateTime.MinValue) - (MainVM?.MisuraSelected?.FirstTimeStamp ?? DateTime.MinValue);
        return _sizeTimeMeasure;
    }

    protected override void ResetTimeCommand_Execute(object? obj)
    {
        this.SizeTempo = MainVM?.MisuraSelected?.Intervallo.Durata;
    }
}
