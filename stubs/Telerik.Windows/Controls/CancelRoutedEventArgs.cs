// Stands in for Telerik UI for WPF: routed-event arguments that a handler can cancel.
using System.Windows;
using Telerik.Windows;

namespace Telerik.Windows.Controls
{
    public class CancelRoutedEventArgs : RadRoutedEventArgs
    {
        public CancelRoutedEventArgs() { }
        public CancelRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }

        public bool Cancel { get; set; }
    }
}
