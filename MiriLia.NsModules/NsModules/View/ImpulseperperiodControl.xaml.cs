/*
 * Code-behind for a view that hosts a ScottPlot WPF plot and exposes it, along with a separately
 * assigned plot helper, to outside code.
 */
using System.Windows;
using System.Windows.Controls;

namespace MiriLia.NsModules.View
{
  /// <summary>
  /// Logica di interazione per ImpulseperperiodControl.xaml
  /// </summary>
  public partial class ImpulsePerPeriodControl : UserControl
  {
    #region Public Properties

    public ScottPlot.WpfPlot PlotControl { get => this.PlotImpulsiPerPeriod; }
    /// <summary>
    /// No code in this class sets it; it holds whatever instance is assigned to it.
    /// </summary>
    public ScottPlotImpulsePerPeriod Plot { get; set; }

    #endregion

    #region Constructor
    /// <summary>
    /// Default - Constructor
    /// </summary>
    public ImpulsePerPeriodControl()
    {
      InitializeComponent();
    }

    #endregion

  }
}
