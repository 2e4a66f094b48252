/*
 * Code-behind for an audio player toolbar built on the Telerik RadToolBar. The constructor only
 * loads the markup, so any behaviour comes from the XAML.
 */
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ViewModel;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace MiriLia.NsModules.View
{
    /// <summary>
    /// Interaction logic for ToolbarAudioPlayerControl.xaml
    /// </summary>
    public partial class ToolbarAudioPlayerControl : RadToolBar
    {
        public ToolbarAudioPlayerControl()
        {
            InitializeComponent();
        }
    }
}
