/*
 * Code-behind that keeps title entries of a parameter list from being selected by a left mouse
 * click.
 */
using System.Windows.Controls;
using System.Windows.Input;
using MiriLia.NsModules.ViewModel;

namespace MiriLia.NsModules.View;

/// <summary>
/// Logica di interazione per LdenConfControl.xaml
/// </summary>
public partial class LdenConfControl : UserControl
{
  #region Constructor

  /// <summary>
  /// Default - Constructor
  /// </summary>
  public LdenConfControl()
  {
    InitializeComponent();
  }

  #endregion

  #region Private Methods

  private void ListParameter_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
  {
    if (e.Source is ContentControl item)
    {
      // Only measures marked as titles are blocked; any other content goes on to normal selection.
      if (item.Content is NsMisuraView mis && mis.IsTitolo)
      {
        // Marking the preview event handled stops the click before the list item reacts, so a
        // title row never becomes selected by mouse.
        e.Handled = true;
      }
    }
  }

  #endregion
}
