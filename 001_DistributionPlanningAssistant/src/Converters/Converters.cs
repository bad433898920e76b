/*
 * One-way WPF binding converters that turn model values (delivery statuses, routes, flags,
 * counters, text lengths) into brushes, visibility, grid column indexes and sizes for the views.
 * Most colour converters go through BrushHelper.ToBrush, which takes a status's own colour or
 * green/red for a bool and gives Transparent for anything else. The opacity variants differ only
 * in the opacity they pass. Every converter derives from OneWayConverter, so a value coming back
 * from the view is dropped with Binding.DoNothing.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using DistributionPlanningAssistant.Model.Session;

namespace DistributionPlanningAssistant.Converters
{
    // Wspólne zamiany wartości na pędzel: status dostawy -> jego kolor, bool -> zielony/czerwony
    internal static class BrushHelper
    {
        /// <summary>
        /// A new SolidColorBrush is built on each call, so the opacity touches only this brush; any
        /// other type, null included, gets the shared Transparent brush with no opacity applied.
        /// </summary>
        public static Brush ToBrush(object value, double opacity)
        {
            Color color;
            if (value is DeliveryStatus status)
                color = status.Color;
            else if (value is bool flag)
                color = flag ? Colors.LightGreen : Colors.LightCoral;
            else
                return Brushes.Transparent;
            return new SolidColorBrush(color) { Opacity = opacity };
        }

        // ConverterParameter "0"/"false" odwraca wartość
        public static bool IsSet(object value, object parameter)
        {
            // Only a boxed true counts: null, the string "True" or any non-bool is false before
            // the inversion below.
            bool flag = value is bool b && b;
            string p = parameter?.ToString();
            // Example: value true with parameter "0" or "FALSE" (any case) gives false; a null or
            // any other parameter keeps the value as it is.
            return (p == "0" || string.Equals(p, "false", StringComparison.OrdinalIgnoreCase)) ? !flag : flag;
        }
    }

    /// <summary>
    /// Base for source-to-view converters; returning Binding.DoNothing from ConvertBack makes a
    /// two-way binding leave the source property unchanged.
    /// </summary>
    public abstract class OneWayConverter : IValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

    // bool -> Visibility (albo pędzel, gdy wiązany jest kolor tła)
    public class BooleanToVisConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool set = BrushHelper.IsSet(value, parameter);
            // The binding's target type picks the result, so one converter serves both Background
            // and Visibility bindings; Collapsed, unlike Hidden, also frees the layout space.
            if (typeof(Brush).IsAssignableFrom(targetType))
                return set ? Brushes.LightGreen : Brushes.White;
            return set ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    // bool -> zielony (true) / czerwony (false)
    public class BoolToColorConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // IsSet always yields a bool, so ToBrush takes its bool branch here and never returns
            // Transparent.
            return BrushHelper.ToBrush(BrushHelper.IsSet(value, parameter), 1);
        }
    }

    // Trasa zbudowana -> zielony, w pracy -> czerwony
    public class BrushRouteConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A Route is replaced by its isBuildRoute value; any other value goes to ToBrush
            // unchanged, so a DeliveryStatus or bool bound directly still gets a colour.
            return BrushHelper.ToBrush(value is Route route ? (object)route.isBuildRoute : value, 1);
        }
    }

    // Typ / status dostawy -> kolor statusu (DeliveryStatus.Color): pełny, jaśniejszy, najjaśniejszy
    public class ColorConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => BrushHelper.ToBrush(value, 1);
    }

    /// <summary>
    /// Same colour at 60% opacity; LightestColorConverter uses 30%, giving three shades of one
    /// status colour.
    /// </summary>
    public class LighterColorConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => BrushHelper.ToBrush(value, 0.6);
    }

    public class LightestColorConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => BrushHelper.ToBrush(value, 0.3);
    }

    /// <summary>
    /// Adds nothing to ColorConverter; the two classes below likewise only repeat their bases under
    /// another name.
    /// </summary>
    public class StatusToColorConverter : ColorConverter
    {
    }

    public class StatusToLighterColorConverter : LighterColorConverter
    {
    }

    public class StatusToLightestColorConverter : LightestColorConverter
    {
    }

    // Priorytet (true) -> czerwony, brak -> przezroczysty
    public class PriorityToColorConverter : OneWayConverter
    {
        /// <summary>
        /// Only a boxed true gives OrangeRed; null, false and non-bool values give Transparent.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is bool priority && priority ? Brushes.OrangeRed : Brushes.Transparent;
    }
}

namespace DistributionPlanningAssistant.Converters
{
    // Obszar trasy wpisany -> jasnożółte tło
    public class AreaRouteConverter : OneWayConverter
    {
        /// <summary>
        /// Any value whose ToString is non-empty counts, so a non-string such as 0 also gives
        /// yellow; only null and empty text stay Transparent.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => string.IsNullOrEmpty(value?.ToString()) ? Brushes.Transparent : Brushes.LightYellow;
    }

    // Trasa specjalna (wpisany tekst) -> pomarańczowe tło
    public class SpecialColorConverter : OneWayConverter
    {
        /// <summary>
        /// Empty gives White here, not Transparent as in AreaRouteConverter.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => string.IsNullOrEmpty(value?.ToString()) ? Brushes.White : Brushes.Orange;
    }

    // Koszt TSP nieustalony (brak lub 0) -> true
    public class RouteToTspConverter : OneWayConverter
    {
        /// <summary>
        /// Convert.ToDecimal reads a string with the binding culture: 0, 0.0 or "0" give true, 12.5
        /// gives false; text that is not a number makes ToDecimal throw.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value == null || System.Convert.ToDecimal(value, culture) == 0;
    }

    // Koszt trasy niezweryfikowany (brak lub 0) -> true
    public class RouteToRouteCostSumConverter : RouteToTspConverter
    {
    }

    // Liczba przystanków -> wysokość listy przystanków
    public class StopsElementCountConverter : OneWayConverter
    {
        /// <summary>
        /// 70 units per stop plus 10: 3 stops give 3 * 70 + 10 = 220; a non-int value counts as 0
        /// stops and gives 10.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => (value is int count ? count : 0) * 70.0 + 10;
    }

    // Licznik zmian większy od zera -> pomarańczowy znacznik
    public class UpdateSourceEventConverter : OneWayConverter
    {
        /// <summary>
        /// Only an int above zero; a negative count or a boxed long gives Transparent.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is int counter && counter > 0 ? Brushes.Orange : Brushes.Transparent;
    }

    // Trasa peryferyjna X-dock -> pole "K" w kolumnie obok
    public class XdockToGridColumnConverter : OneWayConverter
    {
        /// <summary>
        /// The result is an int column index for Grid.Column: 4 for true, 3 for false, null or a
        /// non-bool.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is bool peripheral && peripheral ? 4 : 3;
    }

    // Status dostawy -> jego nazwa
    public class DeliveryStatusConverter : OneWayConverter
    {
        /// <summary>
        /// A non-DeliveryStatus value, or a status whose Status is null, shows as empty text.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => (value as DeliveryStatus)?.Status ?? string.Empty;
    }

    // Długość tekstu -> szerokość pola
    public class StringToWidthConverter : OneWayConverter
    {
        /// <summary>
        /// 7 units per character plus 10: a length of 12 gives 94; a non-int value gives 10.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => (value is int length ? length : 0) * 7.0 + 10;
    }
}
