/*
 * Code-behind that colours the border of a checkbox bound to a measure with that measure's colour
 * when the pointer enters it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using MiriLia.NsModules.ViewModel;

namespace MiriLia.NsModules.View;

/// <summary>
/// Logica di interazione per MisureAssociateControl.xaml
/// </summary>
public partial class MisureAssociateControl : UserControl
{
  #region Constructor
  /// <summary>
  /// Default - Constructor
  /// </summary>
  public MisureAssociateControl()
  {
    InitializeComponent();
  }

  #endregion

  #region Private Methods

  private void CheckBox_MouseEnter(object sender, MouseEventArgs e)
  {
    if (sender is CheckBox chk)
    {
      if (chk.DataContext is NsMisuraView mis)
      {
        // Only the red, green and blue channels are copied, so the border is fully opaque whatever
        // alpha the measure's colour has.
        chk.BorderBrush = new SolidColorBrush(Color.FromRgb(mis.Misura.Color.R, mis.Misura.Color.G, mis.Misura.Color.B));
        e.Handled = true;
      }
    }
  }

  #endregion
}
