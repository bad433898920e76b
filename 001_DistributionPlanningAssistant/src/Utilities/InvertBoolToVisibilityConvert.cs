/*
 * One-way WPF converter that hides an element when the bound bool is true and shows it when the
 * bool is false.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DistributionPlanningAssistant.Utilities
{
    [ValueConversion(typeof(Boolean), typeof(Visibility))]
    public class InvertBoolToVisibleConverter : IValueConverter

    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)

        {
            // Only Visibility targets are accepted, so this converter can bind only to properties
            // of that type; any other target throws.
            if (targetType != typeof(System.Windows.Visibility))
                throw new System.InvalidOperationException("Target must be Visibility enum");


            // True maps to Collapsed, which also frees the element's layout space; false maps to
            // Visible.
            return (((bool)value) == true) ? Visibility.Collapsed : Visibility.Visible;

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)

        { throw new NotImplementedException(); }

    }

}
