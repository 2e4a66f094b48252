using System;
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MiriLia.NsModules.Converter
{
    /// <summary>
    /// Shows the choice of the series type of a colour map only when there are types to choose (after the sonogram is filtered).
    /// 008's Converter/Converter1.cs holds this converter too but can't be built: its VistaAttivaTypeToCursorVisibility
    /// names VistaType.WaveForm/PolarPlot/ModalParam, which no file declares, against NsVistaBase.VistaType (a TreeViewItemType).
    /// </summary>
    public class TipoMisureDisponibiliToVisibility : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is ICollection tipi && tipi.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
