/*
 * Declares what a histogram plotter adds to IPlotter: selecting bars, showing isofonica curves,
 * gaps and user cursors, reacting to axis settings, and plotting a spectral histogram from a
 * TimeHistory and an OctaveMeasureDoc.
 */
using System;
using System.Collections.Generic;
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Misurazioni;
using MiriLia.NsModules.Model;
using MiriLia.NsUtility;

namespace MiriLia.NsModules.ViewModel;

public interface IPlotterHistogram : IPlotter
{
    void Ruota();
    void SelectBar(CursorPosition pos);
    /// <summary>
    /// This overload selects a bar directly by its band value instead of from a CursorPosition.
    /// </summary>
    void SelectBar(double band);
    /// <summary>
    /// The show flag lets one call both display and hide the main curve together with the other
    /// curves.
    /// </summary>
    void ShowIsofonica(Dictionary<double,double> isofonica, Dictionary<double,Dictionary<double, double>> altreIsofoniche, bool show);
    int GetGlobalFromY(double position);
    (double, double) SetGlobaliSize(int numBarre);
    void AxesChanged(AxisSettingsVM settings);
    void ShowGap(double band, double threshold, List<Intervallo<double>> fasceFrequenza);
    /// <summary>
    /// Setta a true cosicchè verranno ri-rendirizzate le barre dei "Globali" filtrate in base alla nuova selezione
    /// </summary>
    bool RefreshGlobali { get; set; }
    void ShowGlobalUserCursors(bool show);
    void PlotSpectralHistogram(TimeHistory serie, DateTime timeStamp, OctaveMeasureDoc omc, UnitàDiMisura um, NsVistaBase? vista = null);
}
