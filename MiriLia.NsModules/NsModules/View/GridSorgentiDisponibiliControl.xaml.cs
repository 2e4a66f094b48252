/*
 * Code-behind for a control that forwards selection changes of a Telerik grid to outside
 * subscribers through its own SelectionChanged event, passing the Telerik event arguments on
 * unchanged.
 */
using System.Windows;
using System.Windows.Controls;

namespace MiriLia.NsModules.View
{
  /// <summary>
  /// Logica di interazione per GridSorgentiDisponibiliControl.xaml
  /// </summary>
  public partial class GridSorgentiDisponibiliControl : UserControl
  {
    #region Constructor

    /// <summary>
    /// Default - Constructor
    /// </summary>
    public GridSorgentiDisponibiliControl()
    {
      InitializeComponent();
    }

    #endregion

    #region Event

    public delegate void SelectionChangeEventHandler(object sender, Telerik.Windows.Controls.SelectionChangeEventArgs e);

    public event SelectionChangeEventHandler SelectionChanged;

    public static readonly RoutedEvent SelectionChangedEvent =
        EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(SelectionChangeEventHandler), typeof(GridSorgentiDisponibiliControl));

    #endregion

    #region Private&Protected Method

    private void RadGridView_SelectionChanged(object sender, Telerik.Windows.Controls.SelectionChangeEventArgs e)
    {
      // Skips forwarding when nobody has subscribed; the sender handed on is this control rather
      // than the inner grid.
      if (SelectionChanged != null)
        SelectionChanged(this, e);
    }

    #endregion
  }
}
