using MiriLia.NsModules.Misurazioni;
using MiriLia.NsModules.Model;
using System.Windows.Media;
using System.Drawing;
using Telerik.Windows.Data;

namespace MiriLia.NsModules.ViewModel;

/// <summary>
/// Shows measurements on a chart.
/// </summary>
public interface IVisualizerMisura
{
    /// <summary>
    /// Delegante ad associare e visualizzare o nasconde una data misura nel diagramma
    /// </summary>
    System.Drawing.Color VisualizzaMisura(Misura misura, bool visualizza, bool offsetZero);
    /// <summary>
    /// Measurements that can be associated with this chart.
    /// </summary>
    RadObservableCollection<NsMisuraView> MisureAssociabili { get; set; }
    MainWindowViewModel MainVM { get; set; }
}
