/*
 * Colours a date red when it is before today and green when it is today or later; null gives a
 * brush with no colour set. The value is parsed from its string form in the current culture, and
 * ConvertBack returns null, so binding is one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace ImportWindow
{
    class DateToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            SolidColorBrush brush = new SolidColorBrush();
            if (value != null)
            {
                // DateTime.Now.Date is midnight today, so 23:59 yesterday is red and 00:01 today
                // is green.
                if (DateTime.Parse(value.ToString()) < DateTime.Now.Date)
                {
                    brush.Color = Colors.Red;
                }
                else
                {
                    brush.Color = Colors.Green;
                }
            }
            return brush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
