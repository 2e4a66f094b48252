#pragma warning disable S1133

using MiriLia.NsModules.Db;
using MiriLia.NsUtility;

using ScottPlot.Renderable;

using System;
using System.Collections.Generic;
using System.Drawing;

namespace MiriLia.NsModules.ViewModel
{
    /// <summary>
    /// A plot surface for time histories and spectra with movable cursors. Series are keyed by
    /// string ids, while cursors are keyed by int.
    /// </summary>
    public interface IPlotter
    {
        /// <summary>
        /// Identifies this plotter instance among several open plots.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Selects the color of the misura depending on whether it is a main or a noise spike.
        /// </summary>
        /// <param name="th">Time History with data to chart.</param>
        /// <param name="id">Time History ID.</param>
        /// <param name="parameter">Parameter to display.</param>
        /// <param name="misuraColor">Color of the main survey if a noise peak h misuraColor null el the color principale.</param>
        /// <param name="cursori">Cursori al momento della selezione.</param>
        /// <param name="sampleFreq">Time-to-plot resolution (Fast = 125ms, Slow = 1s).</param>
        /// <param name="um">Picture unit of measurement.</param>
        /// <param name="clear">Indicates cleaning the area before rendering.</param>
        /// <param name="bandLabelY">Label to convert Y in a manner similar to AxesChanged.</param>
        /// <param name="lineWeight">Thickness of the sample point line.</param>
        /// <param name="bandLabelX">Label to convert X in a manner similar to AxesChanged.</param>
        /// <param name="showPuntiValore">Indicates that the points of the values have to be shown.</param>
        /// <param name="preserveZoom">Indicates that the zoom is to be maintained if the parameter does not change.</param>
        /// <param name="offsetZero">Indica che il grafico della serie temporale deve essere offsettata con la base a 0 o al minimo valore.</param>
        /// <param name="cursorSemiWidth">Indica che i cursori orizzontali vanno anche medialmente considerati come verticali.</param>
        /// <returns>Indica l'indice della serie tracciata all'interno del grafico.</returns>
        (int, Color?) TimeHistory(MiriLia.NsUtility.TimeHistory th, string id, string parameter, List<Cursor> cursori, double sampleFreq, UnitàDiMisura um, bool clear = true, Color? misuraColor = null, string bandLabelY = null, int lineWeight = 1, string bandLabelX = null, bool showPuntiValore = false, bool preserveZoom = false, bool offsetZero = true, bool cursorSemiWidth = false);

        /// <summary>
        /// Adatta il Plotter ad una qualunque diversa scala delle ordinate. La soglia viene indicata in dBAI
        ///  e rappresenta il valore soglia (spread) di equiparazione alle diverse scale nello standard
        /// di riferimento.
        /// </summary>
        /// <param name="yAxis">La scala in essere con le ordinate da analizzare.</param>
        /// <param name="xAxisDim">The x-axis dimensions to plot.</param>
        void AxesChanged(Axis yAxis, AxisDimensions xAxisDim = null);

        /// <summary>
        /// Sposta il Cursore in maniera discreta facendolo coincidere il passo del time history
        /// contenuto all'interno del Plotter.
        /// Posiziona il cursore orizzontale dove è presente il valore indicato nell'intero List fornito in input, se presente.
        /// </summary>
        /// <param name="key">Plot index</param>
        /// <param name="type">Tipologia di cursore da posizionare.</param>
        /// <param name="newPos">nuova posizione richiesta.</param>
        /// <param name="isModified">Indicates if the alignment causes changes.</param>
        void CursorAlign(int key, CursorType type, double newPos, bool isModified = true);

        /// <summary>
        /// Value range of the plotted data, available for scaling the Y axis.
        /// </summary>
        Intervallo<double> RangeValori { get; }

        /// <summary>
        /// Called when this plotter's tab becomes the active one.
        /// </summary>
        void TabAttivo();

        void Refresh();

        /// <summary>
        /// Aggiorna i dati relativi alla TH indicata analizzando il precedente controllo.
        /// </summary>
        /// <param name="id">Chiave della TimeHistory da riaggiornare</param>
        /// <param name="newTh">Nuova TimeHistory da inserire e pre-attiva.</param>
        /// <param name="um">Unità di misura</param>
        /// <param name="render">Indica che il render è atteso nell'esito del metodo.</param>
        void RefreshTimeHistory(string id, TimeHistory newTh, UnitàDiMisura um, bool render = true);

        /// <summary>
        /// Genera un bitmap dall'ultimo Plot.
        /// Il plot generato mantiene in formato pieno tutte le informazioni del grafico al loro interno.
        /// </summary>
        /// <param name="width">Larghezza del bitmap generato.</param>
        /// <param name="height">Altezza del bitmap generato.</param>
        /// <returns>Oggetto Bitmap restituito da ScottPlot rappresentante il plot attivo.</returns>
        Bitmap GetCurrentBitmap(double width = 0, double height = 0);

        /// <summary>
        /// Redraws the series with the given id using a new graphic scale.
        /// </summary>
        void ChangeScale(string id, TimeHistory newTh, ScalaGrafica scalaGrafica);

        /// <summary>
        /// Restituisce il punto più vicino o uguale alla ricerca indicata sull'asse X.
        /// </summary>
        /// <param name="point">Il punto in input sull'asse X su cui effettuare la ricerca.</param>
        /// <returns>Se presente viene restituito il punto nella discretizzazione del plot, altrimenti il valore in input.</returns>
        double GetPointNearestX(double point);

        (double MinMax, double Max, double Fonometrica, double Lamax) RedrawTimeHistory(string id, TimeHistory newTh, string parameter, double sampleFreq, UnitàDiMisura um, bool showPuntiValore = false, bool preserveZoom = false, bool offsetZero = true);

        /// <summary>
        /// Hides every cursor and returns the keys of the vertical and horizontal ones. Pass these
        /// lists unchanged to RestoreCursoreHidden to show the same cursors again.
        /// </summary>
        void HideAllCursors(out List<int> vcursors, out List<int> hcursors);

        /// <summary>
        /// Highlights a source's span on the plot. enableDrag lets the user drag its edges, and the
        /// spectral flag selects the spectral view.
        /// </summary>
        void HilightTimeHistory(NsSorgente sorgente, bool clear = true, bool spectral = false, bool enableDrag = true);

        /// <summary>
        /// Rimuove l'evidenziatura della TH indicata.
        /// </summary>
        /// <param name="id">Chiave della TimeHistory da riaggiornare</param>
        void ClearHighlight(string id = null, bool maschere = true);

        /// <summary>
        /// Shows again the cursors hidden by HideAllCursors, using the key lists it returned.
        /// </summary>
        void RestoreCursoreHidden(List<int> vcursors, List<int> hcursors);

        /// <summary>
        /// vertical chooses which cursor set the key refers to, since vertical and horizontal
        /// cursors can share a key.
        /// </summary>
        void RemoveCursor(int key, bool vertical);

        void ShowPoints(bool show);

        void AddCursor(Cursor c);

        /// <summary>
        /// plotIndex defaults to an empty string, not null. Set drag true for moves coming from a
        /// mouse drag.
        /// </summary>
        void PosizonaCursore(int key, double x, bool vertical, string plotIndex = "", bool drag = false, bool isModified = true, string vistaId = null);

        /// <summary>
        /// Applies the edits made to a source to its highlighted region on the plot.
        /// </summary>
        void SorgenteEdit(Sorgente s);

        /// <summary>
        /// Imposta l'intervallo visualizzato sull'asse X del Plotter.
        /// </summary>
        /// <param name="intervallo">Intervallo da impostare sull'asse X del grafico.</param>
        void SetAxisX(Intervallo<double> intervallo);

        /// <summary>
        /// Imposta l'intervallo visualizzato sull'asse Y del Plotter.
        /// </summary>
        /// <param name="intervallo">Intervallo da impostare sull'asse Y del grafico.</param>
        void SetAxisY(Intervallo<double> intervallo);

        /// <summary>
        /// Moves the playback cursor to the given time so it follows the audio.
        /// </summary>
        void SynchAudioCursor(DateTime position);

        (double Min, double Max) GetMinMaxX();

        (double Min, double Max) GetMinMaxY();

        (double Min, double Max) GetMinMaxZ();

        (DateTime Min, DateTime Max) GetCurrentMinMaxTime();

        (double Min, double Max) GetCurrentMinMaxAmplitude();

        (double Min, double Max) GetCurrentMinMaxFrequency();

        /// <summary>
        /// Changes the colour of the highlighted span for the given source.
        /// </summary>
        void ChangeSourceColor(NsSorgente sorgente, Color color);
    }
}
