/*
 * WPF binding converter between DesiredState values and their display labels: Convert turns a
 * state into its label and ConvertBack turns a label back into a state.
 */
using DorvaRel.Models;
using System;
using System.Windows.Data;

namespace DorvaRel.Converter
{
    class StateValueConv : IValueConverter
    {
        /// <summary>
        /// value must be a boxed DesiredState, because the unboxing cast throws on null or on
        /// another type. A value with no case here gives an empty string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var data = (DesiredState)value;
            string state = "";
            switch (data)
            {
                case DesiredState.READ_ONLY:
                    state = "Read Only";
                    break;
                case DesiredState.READ_WRITE:
                    state = "Read Write";
                    break;
                case DesiredState.OFF:
                    state = "Off";
                    break;
                case DesiredState.ERROR:
                    state = "Error";
                    break;
            }

            return state;

        }

        /// <summary>
        /// "Error", unknown text and null all map to OFF, so ERROR is not restored from its label.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var state = DesiredState.OFF;
            switch (value as string)
            {
                case "Read Only":
                    state = DesiredState.READ_ONLY;
                    break;
                case "Read Write":
                    state = DesiredState.READ_WRITE;
                    break;
                case "Off":
                    state = DesiredState.OFF;
                    break;
            }
            return state;
        }
    }
}
