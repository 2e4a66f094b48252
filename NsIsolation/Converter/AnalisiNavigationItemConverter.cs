using System;
using System.Globalization;
using System.Windows.Data;
using MiriLia.NsModules.NsIsolation.ViewModel;

namespace MiriLia.NsModules.NsIsolation.Converter
{
    /// <summary>
    /// Gives an analysis sub-control (levels, reverberation, indexes of a partition or an equipment)
    /// its navigation item over the main view model; the parameter names the sub-control.
    /// </summary>
    public class AnalisiNavigationItemConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is IsolationMainVM mainVM ? new AnalisiNavigationItem(mainVM) { TemplateName = parameter as string ?? string.Empty, Title = parameter as string ?? string.Empty } : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            (value as AnalisiNavigationItem)?.MainVM;
    }
}
