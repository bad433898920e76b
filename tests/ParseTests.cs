/*
 * Checks that Parse.parse2Date reads dashed and dotted day-month-year dates and ISO dates, and
 * returns null for empty text, words and out-of-range values. The assembly attribute turns off
 * parallel tests, because EtlRun changes the process directory and StoperTests redirects
 * Console.Out.
 */
using System;
using SRTools;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class ParseTests
    {
        [Theory]
        [InlineData("10-12-2026")]      // nazwa pliku zapisu sesji
        [InlineData("10.12.2026")]      // data z eksportu SAP
        [InlineData("2026-12-10")]
        public void parse2Date_reads_the_dates_its_callers_give(string text)
        {
            Assert.Equal(new DateTime(2026, 12, 10), Parse.parse2Date(text));
        }

        [Theory]
        [InlineData("")]
        [InlineData("auto")]
        [InlineData("32-13-2026")]
        public void parse2Date_gives_null_for_no_date(string text)
        {
            Assert.Null(Parse.parse2Date(text));
        }
    }
}
