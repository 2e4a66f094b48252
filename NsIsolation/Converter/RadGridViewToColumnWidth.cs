/*
 * Produces a pixel width equal to the summed ActualWidth of the first five columns of a
 * RadGridView.
 */
namespace MiriLia.NsModules.NsIsolation.Converter
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using Telerik.Windows.Controls;

    [ValueConversion(typeof(RadGridView), typeof(GridViewLength) )]
    class RadGridViewToColumnWidth : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double columnWidth = 0;
            
            if(value is RadGridView)
            {
                var radGridView = value as RadGridView;
                // Expects at least five columns, because with fewer the Columns indexer throws.
                // Input that is not a RadGridView gives a zero-pixel width.
                for (int i = 0; i < 5; i++)
                {
                    columnWidth += radGridView.Columns[i].ActualWidth;
                }                
            }            

            return new GridViewLength(columnWidth, GridViewLengthUnitType.Pixel);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
