using System;
using System.Globalization;
using System.Windows.Data;
using MiriLia.NsModules.NsIsolation.ViewModel;

namespace MiriLia.NsModules.NsIsolation.Converter
{
    /// <summary>
    /// Gives the analysis sub-controls (levels, reverberation, indexes of a partition or an
    /// equipment) of a pane their navigation item over the main view model, once the pane's own
    /// analysis (values[1]) is the active one (values[0]): their handlers read the active analysis
    /// when the item arrives, and the levels plots must listen to PartitionAttivaChanged before it
    /// is raised for it. While another analysis is active the pane keeps its item.
    /// </summary>
    public class AnalisiNavigationItemConverter : IMultiValueConverter
    {
        private AnalisiNavigationItem _item;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
            values.Length == 2 && values[0] is MainVMPartBase analisi && ReferenceEquals(values[0], values[1])
                ? _item ??= new AnalisiNavigationItem(analisi.MainVM)
                : Binding.DoNothing;

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
