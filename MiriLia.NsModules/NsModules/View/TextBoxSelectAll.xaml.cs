/*
 * A text box that selects all of its text each time it gets focus, so typing replaces it.
 */
using System.Windows;
using System.Windows.Controls;

namespace MiriLia.NsModules.View
{
    public class TextBoxSelectAll :TextBox
    {


        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            SelectAll();
        }

    }
}
