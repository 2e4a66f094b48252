/*
 * Code-behind whose preview left-button handler swallows presses on list items whose content is an
 * NsMisuraView with IsTitolo set, so those title entries never reach the list's normal click
 * handling.
 */
using MiriLia.NsModules.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MiriLia.NsModules.View
{
    public partial class ConfPeriodoMaggiorDisturboControl : UserControl
    {
        public ConfPeriodoMaggiorDisturboControl()
        {
            InitializeComponent();
        }

        private void ListParameter_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var content = e.Source as ContentControl;
            if (content != null)
            {
                var nsView = content.Content as NsMisuraView;
                if (nsView != null && nsView.IsTitolo)
                {
                    // Handling the tunnelling preview event stops the press before the item's own
                    // mouse-down runs.
                    e.Handled = true;
                }
            }
        }
    }
}
