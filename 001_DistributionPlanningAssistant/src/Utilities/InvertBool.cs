/*
 * WPF value converter that negates a boolean in both directions, so a two-way binding can show and
 * write the opposite of a bool property.
 */
using System;
using System.Globalization;
using System.Windows.Data;


namespace DistributionPlanningAssistant.Utilities
{
    [ValueConversion(typeof(bool), typeof(bool))]
    public class InvertBool : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws on null or non-bool input.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
