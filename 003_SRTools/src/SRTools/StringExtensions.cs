/*
 * Adds a substring test with a caller-chosen StringComparison: true when IndexOf finds toCheck.
 */
using System;

namespace SRTools
{
    public static class StringExtensions
    {
        public static bool extContains(this string source, string toCheck, StringComparison comp)
        {
            return source.IndexOf(toCheck, comp) >= 0;
        }
    }
}
