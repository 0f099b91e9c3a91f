/*
 * Multi-binding converter that returns true when its first two values have the same string form,
 * or when either one is still DependencyProperty.UnsetValue.
 */
using System;
using System.Windows.Data;

namespace DorvaRel.Converter
{
    class MultiValueConv : IMultiValueConverter
    {
        /// <summary>
        /// Needs at least two values; a null entry throws when ToString is called on it.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var value1 = values[0].ToString();
            var value2 = values[1].ToString();
            if (value1 == "{DependencyProperty.UnsetValue}"
                || value2 == "{DependencyProperty.UnsetValue}"
                || value1 == value2)
                return true;

            else
                return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
