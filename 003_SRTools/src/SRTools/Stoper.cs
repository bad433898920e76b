/*
 * Measures wall-clock time per named segment and prints the totals to the console. Each start call
 * stops the shared Stopwatch, adds its elapsed time to the segment that was running, then restarts
 * it for the new segment. Segments keep their first-seen order through SortedKey, so printTimes
 * lists names and totals in the order each name was first started. Nothing is counted until start
 * has been called once.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace SRTools
{
    public class Stoper
    {
        /// <summary>
        /// Running total in milliseconds per segment; the SortedKey keys make iteration follow
        /// first-start order, not alphabetical order.
        /// </summary>
        SortedDictionary<SortedKey, long> dane;
        /// <summary>
        /// Maps each name to its single SortedKey, so a repeated name adds to its existing total
        /// instead of creating a new column.
        /// </summary>
        Dictionary<string, SortedKey> klucze;
        string ostatniKlucz;
        Stopwatch sw;
        string stoperName;

        public Stoper(string stoperName)
        {
            this.stoperName = stoperName;
            sw = new Stopwatch();
            dane = new SortedDictionary<SortedKey, long>();
            klucze = new Dictionary<string, SortedKey>();
        }

        public void start(string nazwaOdcinka)
        {
            sw.Stop();
            // Credits the segment that just ended before switching; without this, its time since
            // the last Restart would be lost.
            updatePrevious();

            if (!klucze.ContainsKey(nazwaOdcinka))
            {
                SortedKey k = new SortedKey(nazwaOdcinka);
                klucze.Add(nazwaOdcinka, k);
                dane.Add(k, 0);
            }

            ostatniKlucz = nazwaOdcinka;
            sw.Restart();
        }

        private void updatePrevious()
        {
            if (ostatniKlucz != null)
            {
                // Adds the time since the last Restart, e.g. 150 ms into a total of 200 gives 350.
                dane[klucze[ostatniKlucz]] += sw.ElapsedMilliseconds;
            }
        }

        public void printTimes()
        {
            updatePrevious();
            // Restarts after crediting, so the next start or print adds only time after this point
            // and nothing is counted twice.
            sw.Restart();
            System.Console.WriteLine();
            System.Console.WriteLine("Wydruk stopera {0}", stoperName);
            foreach (SortedKey k in dane.Keys)
            {
                System.Console.Write("{0,-20}", k.nazwaKlucza);
            }

            System.Console.WriteLine();
            foreach (long s in dane.Values)
            {
                System.Console.Write("{0,-20:N0}", s);
            }

            System.Console.WriteLine();
            System.Console.WriteLine();
        }
    }

    class SortedKey : System.IComparable<SortedKey>
    {
        /// <summary>
        /// Static, so order numbers keep rising across every Stoper instance.
        /// </summary>
        static int count = 0;

        private int kolejnosc { get;}
        public string nazwaKlucza { get ;}

        public SortedKey(string nazwaKlucza)
        {
            this.nazwaKlucza = nazwaKlucza;
            count++;
            kolejnosc = count;
        }

        /// <summary>
        /// Compares only creation order, so two keys with the same name are still distinct.
        /// </summary>
        public int CompareTo(SortedKey k)
        {
            if (kolejnosc > k.kolejnosc) return 1;
            else if (kolejnosc == k.kolejnosc) return 0;
            else return -1;
        }
    }
}
