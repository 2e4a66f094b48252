/*
 * Multi-value converters that compare two NsSorgente bindings by Id: the current source comes
 * first and the original source second. The two Visibility converters accept two or more values,
 * while the two bool converters need exactly two. When either binding isn't an NsSorgente, all
 * four return Collapsed or false. So in that case each Neg variant is not the opposite of its
 * partner. ConvertBack returns null in each of them, so the bindings only work one way.
 */
using MiriLia.NsModules.Db;
using MiriLia.NsModules.Model;
using MiriLia.NsModules.ResourceDictionaries;
using MiriLia.NsModules.ViewModel;
using log4net.Filter;
using System;
using System.Windows;
using System.Windows.Data;

namespace MiriLia.NsModules.Converter
{
    /// <summary>
    /// Visible when the Ids differ. For example, Ids 3 and 5 give Visible, while 4 and 4 give
    /// Collapsed.
    /// </summary>
    public class OriginSorgenteToVisibility : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility ret = Visibility.Collapsed;
            // Values after the second one are ignored.
            if (value.Length >= 2)
            {
                if (value[0] is NsSorgente currentSorg)
                {
                    if (value[1] is NsSorgente origSorg)
                    {
                        ret = currentSorg.Id != origSorg.Id ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
            }
            return ret;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Visible when both Ids are equal; otherwise Collapsed.
    /// </summary>
    public class OriginSorgenteToVisibilityNeg : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility ret = Visibility.Collapsed;
            if (value.Length >= 2)
            {
                if (value[0] is NsSorgente currentSorg)
                {
                    if (value[1] is NsSorgente origSorg)
                    {
                        ret = currentSorg.Id != origSorg.Id ? Visibility.Collapsed : Visibility.Visible;
                    }
                }
            }
            return ret;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// True when the Ids differ. Unlike the Visibility converters, a third value makes it return
    /// false.
    /// </summary>
    public class OriginSorgenteToBool : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool ret = false;
            if (value.Length == 2)
            {
                if (value[0] is NsSorgente currentSorg)
                {
                    if (value[1] is NsSorgente origSorg)
                    {
                        ret = currentSorg.Id != origSorg.Id;
                    }
                }
            }
            return ret;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// True when both Ids are equal, and false for any other input.
    /// </summary>
    public class OriginSorgenteToBoolNeg : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool ret = false;
            if (value.Length == 2)
            {
                if (value[0] is NsSorgente currentSorg)
                {
                    if (value[1] is NsSorgente origSorg)
                    {
                        ret = currentSorg.Id == origSorg.Id;
                    }
                }
            }
            return ret;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
