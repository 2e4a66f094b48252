// Stands in for Telerik UI for WPF: the dialog window and its PreviewClosed / Closed event arguments.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public class WindowPreviewClosedEventArgs : RoutedEventArgs
    {
        public bool? Cancel { get; set; }
        public bool? DialogResult { get; set; }
    }

    public class WindowClosedEventArgs : RoutedEventArgs
    {
        public bool? DialogResult { get; set; }
    }

    /// <summary>
    /// A WPF window whose owner may be any content control (its window is used), raising PreviewClosed
    /// (Cancel = true keeps it open) and Closed with the dialog result, which it keeps whether it was shown
    /// modally or not.
    /// </summary>
    public class RadWindow : Window
    {
        public new ContentControl Owner
        {
            get => base.Owner;
            set => base.Owner = value == null ? null : value as Window ?? GetWindow(value);
        }

        private bool? dialogResult;
        private bool modal;

        /// <summary>Kept by the window itself, so that a window opened with Show() carries it too; setting it closes the window.</summary>
        public new bool? DialogResult
        {
            get => dialogResult;
            set
            {
                dialogResult = value;
                if (modal) base.DialogResult = value;
                else Close();
            }
        }

        public new bool? ShowDialog()
        {
            modal = true;
            base.ShowDialog();
            return dialogResult;
        }

        public event EventHandler<WindowPreviewClosedEventArgs> PreviewClosed;

        public new event EventHandler<WindowClosedEventArgs> Closed;

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            var args = new WindowPreviewClosedEventArgs { DialogResult = DialogResult };
            PreviewClosed?.Invoke(this, args);
            if (args.Cancel == true)
                e.Cancel = true;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Closed?.Invoke(this, new WindowClosedEventArgs { DialogResult = DialogResult });
        }
    }
}
