/*
 * Window that shows the properties of one octave measurement document by wrapping it in a
 * MisuraPropVM as its data context. Its close button handler only closes the window.
 */
using MiriLia.NsModules.ResourceDictionaries.Interface;
using MiriLia.NsModules.ResourceDictionaries.Model;
using MiriLia.NsModules.ResourceDictionaries.View;
using MiriLia.NsUtility;
using System.Windows;
using System.Windows.Controls;

using Telerik.Windows.Controls;

namespace MiriLia.NsModules.NsIsolation.View
{
    /// <summary>
    /// Interaction logic for MisuraPropView.xaml
    /// </summary>
    public partial class MisuraPropView : OkCancelWindow
    {
        public MisuraPropView(MiriLia.NsModules.Db.OctaveMeasureDoc omd)
        {
            InitializeComponent();
            DataContext = new ViewModel.MisuraPropVM(omd);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
