using System.Windows;
using System.Windows.Controls;

namespace MiriLia.NsModules.View;

/// <summary>
/// Logica di interazione per MapToolbarControl.xaml
/// </summary>
public partial class MapToolbarControl : UserControl
{

  #region Constructor

  /// <summary>
  /// Default - Constructor
  /// </summary>
  public MapToolbarControl()
  {
    this.InitializeComponent();
  }

  #endregion

  #region DependencyProperty

  private static object OnIsCheckedViewRangeCoerced(DependencyObject d,
  object baseValue)
  {
    return OnIsCheckedViewRangeCoerced(baseValue);
  }

  /// <summary>
  /// Coercion passes the value through unchanged.
  /// </summary>
  private static object OnIsCheckedViewRangeCoerced(object baseValue)
  {
    return baseValue;
  }

  #endregion

  #region Event

  /// <summary>
  /// Gestore dell'evento del pulsante relativo alla reinizializzazione della mappa
  /// </summary>
  public event RoutedEventHandler MapResetButton_ClickEvent;
  /// <summary>
  /// Re-raises the click with the toolbar as sender, so hosts subscribe to the control rather than
  /// its inner button. With no subscriber the click does nothing.
  /// </summary>
  private void MapResetButton_Click(object sender, RoutedEventArgs e)
  {
    this.MapResetButton_ClickEvent?.Invoke(this, e);
  }

  /// <summary>
  /// Gestore dell'evento del pulsante abilitando la scelta del Livello Massimo e Minimo delle rose
  /// </summary>
  public event RoutedEventHandler RangeViewButton_CheckedEvent;
  private void RangeViewButton_Checked(object sender, RoutedEventArgs e)
  {
    this.RangeViewButton_CheckedEvent?.Invoke(this, e);
  }

  #endregion
}
