/*
 * WPF converter that turns a DesiredState array into a list of display labels for binding.
 */
using DorvaRel.Models;
using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace DorvaRel.Converter
{
    class DesiredStateValueListConv : IValueConverter
    {
        /// <summary>
        /// ERROR and unlisted values are left out, so a label's position can differ from the
        /// state's index in the array; continue moves on to the next element.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var datas = (DesiredState[])value;
            var state = new List<string>();

            foreach (var data in datas)
            {
                switch (data)
                {
                    case DesiredState.READ_ONLY:
                        state.Add("Read Only");
                        continue;
                    case DesiredState.READ_WRITE:
                        state.Add("Read Write");
                        continue;
                    case DesiredState.OFF:
                        state.Add("Off");
                        continue;

                }
            }

            return state;

        }

        /// <summary>
        /// Always returns an empty string, whatever value is passed in.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }
    }
}
