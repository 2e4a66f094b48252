using System.Windows.Controls;

namespace MiriLia.NsModules.View;

/// <summary>
/// Logica di interazione per ImpulsiViewControl.xaml
/// </summary>
public partial class ImpulsiViewControl : UserControl
{
  /// <summary>
  /// All content comes from XAML, and the constructor only loads it.
  /// </summary>
  public ImpulsiViewControl()
  {
    InitializeComponent();
  }
}
