using System;
using System.Globalization;

namespace SRTools
{
    public static class Parse
    {
        // Formaty dat spotykane w nazwach plików zapisu (dd-MM-yyyy), eksportach SAP i macierzy odległości
        private static readonly string[] DateFormats =
        {
            "dd-MM-yyyy", "dd.MM.yyyy", "dd/MM/yyyy", "yyyy-MM-dd", "yyyyMMdd",
            "dd.MM.yyyy HH:mm:ss", "dd-MM-yyyy HH:mm:ss", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.fff",
            "d.M.yyyy", "d-M-yyyy", "d/M/yyyy"
        };

        // Zwraca datę zapisaną w tekście albo null, gdy tekst nie jest datą
        public static DateTime? parse2Date(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            text = text.Trim();
            if (DateTime.TryParseExact(text, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date)
                || DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
            {
                return date;
            }
            return null;
        }
    }
}
