/*
 * Captures what Stoper.printTimes writes to the console and checks its times and the order of
 * sections.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using SRTools;

namespace Tests
{
    public class StoperTests
    {
        // Wiersze wydruków printTimes: nazwy odcinków i czasy w ms
        private static string[][] Print(Stoper stoper)
        {
            // Console.Out is swapped for a StringWriter and always restored in finally. The output
            // is split into lines of whitespace-separated tokens, with empty lines dropped.
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try { stoper.printTimes(); } finally { Console.SetOut(console); }
            return output.ToString().Split('\n').Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries)).Where(l => l.Length > 0).ToArray();
        }

        [Fact]
        public void printTimes_between_sections_counts_the_running_section_once()
        {
            var stoper = new Stoper("test");
            stoper.start("a");
            Thread.Sleep(300);
            Print(stoper);
            stoper.start("b");

            // The third printed line holds the times, and NumberStyles.Number lets them carry
            // thousands separators. Section a ran about 300 ms, so a doubled count from the
            // earlier print would fall above 550.
            long a = long.Parse(Print(stoper)[2][0], System.Globalization.NumberStyles.Number);
            Assert.InRange(a, 290, 550);
        }

        [Fact]
        public void sections_print_in_the_order_they_were_started_also_past_256()
        {
            var stoper = new Stoper("wiele");
            var names = Enumerable.Range(0, 300).Select(i => "o" + i).ToArray();
            foreach (var name in names)
                stoper.start(name);

            // The second printed line must list all 300 names in the order they were started.
            Assert.Equal(names, Print(stoper)[1]);
        }
    }
}
