/*
 * Converts between an integer index and one of seven interval labels, from "1 Minute" at index 0
 * to "1 Day" at index 6.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Windows.Data;


namespace DorvaRel.Converter
{
    public class StringConverter : IValueConverter
    {
        /// <summary>
        /// value must be a boxed int. A negative index gives null, and an index above 6 makes
        /// ElementAt throw ArgumentOutOfRangeException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var optionsInString = new List<string>() { "1 Minute", "5 Minutes", "10 Minutes", "15 Minutes", "30 Minutes", "1 Hour", "1 Day" };

            if (!((int)value < 0))
            {
                return optionsInString.ElementAt((int)value);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// value is one of the labels; returns its index, or -1 for any other value.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var optionsInString = new List<string>() { "1 Minute", "5 Minutes", "10 Minutes", "15 Minutes", "30 Minutes", "1 Hour", "1 Day" };

            return optionsInString.IndexOf(value as string);
        }
    }

}
