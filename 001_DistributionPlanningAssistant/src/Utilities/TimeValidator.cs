/*
 * Checks a time typed as hhmm digits and returns it as four characters, or "0000" when it does not
 * match, optionally warning the user.
 */
using System.Text.RegularExpressions;
using System.Windows;

namespace DistributionPlanningAssistant.Utilities
{
    internal static class TimeValidator
    {
        public static string ValidateTime(string text, bool showErrorMessage = false, bool allowNull = false)
        {
            // With allowNull set, null or empty input is returned unchanged; without it, null
            // input reaches Regex.IsMatch, which throws.
            if (allowNull && string.IsNullOrEmpty(text))
            {
                return text;
            }
            string goodtext = text;
            // Accepts 3 or 4 digits: hours 0–23 with an optional leading zero, then minutes 00–59,
            // so "930" and "0930" pass while "2400" fails.
            if (!Regex.IsMatch(goodtext, "^([01]?[0-9]|2[0-3])[0-5][0-9]$"))
            {
                if (showErrorMessage)
                {
                    MessageBox.Show("Wrong time format, should be \"hhMM\" eg. \"2359\"");
                }
                goodtext = "0000";
            }
            // Three-digit input is padded, so "930" becomes "0930".
            if (goodtext.Length == 3)
            {
                goodtext = "0" + goodtext;
            }

            return goodtext;
        }

    }
}
