/*
 * Declares what a plot view offers. It draws, redraws and rescales time histories addressed by
 * string ids. It manages vertical and horizontal cursors addressed by integer keys, highlights
 * sources and exports the current image as a Bitmap. IPlotterTimeHistory extends it with interval
 * highlighting, quotations and time-band overlays. TimeHistory returns a tuple of an integer key
 * and an optional color for the plotted series.
 */
namespace MiriLia.NsModules.Plotter;

using System.Drawing;
using System.Collections.Generic;
using MiriLia.NsUtility;
using Db;
using ScottPlot.Renderable;

using SdColor = System.Drawing.Color;



  public interface IPlotter
  {
    string Id { get; }
    (int key, SdColor? color) TimeHistory(TimeHistory th, string id, string parameter, List<Cursor> cursori, double sampleFreq, UnitàDiMisura um, bool clear = true, SdColor? misuraColor = null,
      string bandLabelY = null, int lineWeight = 1, string bandLabelX = null);

    void AxesChanged(Axis yAxis, AxisDimensions xAxisDim = null);

    void CursorAlign(int key, CursorType type, double newPos, bool isModified = true);

    Intervallo<double> RangeValori { get; }

    void TabAttivo();

    void Refresh();

    void RefreshTimeHistory(string id, TimeHistory newTh, UnitàDiMisura um, bool render=true);

    Bitmap GetCurrentBitmap();

    void ChangeScale(string id, TimeHistory newTh, ScalaGrafica scalaGrafica);

    double GetPointNearestX(double point);

    (double Xmin, double Xmax, double Ymin, double Ymax) RedrawTimeHistory(string id, TimeHistory newTh, 
      string parameter, double sampleFreq, UnitàDiMisura um, bool preserveZoom = false);
    
    /// <summary>
    /// The two out lists split cursor keys into vertical and horizontal. RestoreCursoreHidden below
    /// takes the same pair of lists, so they can be handed back unchanged.
    /// </summary>
    void HideAllCursors(out List<int> vcursors, out List<int> hcursors);
    
    void HilightTimeHistory(Sorgente sorgente, bool clear = true, bool spectral = false, bool enableDrag = true);

    void ClearHighlight(string id = null);
    void RestoreCursoreHidden(List<int> vcursors, List<int> hcursors);
    void RemoveCursor(int key, bool vertical);
    void ShowPoints(bool show);
    void AddCursor(Cursor c);
    void PosizonaCursore(int key, double x, bool vertical, string plotIndex="", bool drag=false);

  }

  public interface IPlotterTimeHistory: IPlotter
  {
    void HilightIntervallo(Sorgente sorgente, string idIntervallo, TimeHistory runningLeq);
    void ShowQuotation(bool show);
    void ShowFasceOrarie(bool show, List<IntervalloDateTime> fasce, int numFasce);
    void HilightGenericIntervallo(IntervalloDateTime intervallo, Color color, bool show = true, bool clear = false);
  }
