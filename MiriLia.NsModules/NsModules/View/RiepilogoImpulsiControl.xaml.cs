/*
 * Code-behind for a user control that only loads its XAML layout; its TextBlock click handler does
 * nothing when the event fires.
 */
using System.Windows;
using System.Windows.Controls;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// Interaction logic for RiepilogoImpulsiControl.xaml
    /// </summary>
    public partial class RiepilogoImpulsiControl : UserControl
    {
        public RiepilogoImpulsiControl()
        {
            InitializeComponent();
        }

        private void TextBlock_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
