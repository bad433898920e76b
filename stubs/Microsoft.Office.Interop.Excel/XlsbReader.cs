// Część zastępstwa programu Excel: minimalny odczyt skoroszytu .xlsb (ZIP z rekordami BIFF12) -
// nazwy arkuszy, teksty współdzielone i wartości komórek (liczby, daty, teksty, wartości logiczne, wyniki formuł).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Only cell values are taken from the .xlsb file: formulas come through as their last computed
    /// results, and number formats serve only to turn date-styled numbers into DateTime, whereas
    /// Excel's own Open and SaveAs keep formulas and formatting in the saved workbook.
    /// </summary>
    internal static class XlsbReader
    {
        private const int BrtRowHdr = 0, BrtCellRk = 2, BrtCellBool = 4, BrtCellReal = 5, BrtCellSt = 6, BrtCellIsst = 7,
            BrtFmlaString = 8, BrtFmlaNum = 9, BrtFmlaBool = 10, BrtSSTItem = 19, BrtBundleSh = 156,
            BrtShortBlank = 12, BrtShortIsst = 18, BrtFmt = 44, BrtXF = 47, BrtBeginCellXFs = 617, BrtEndCellXFs = 618;

        // Arkusze w kolejności skoroszytu: nazwa -> (wiersz, kolumna) -> wartość
        public static List<KeyValuePair<string, Dictionary<Tuple<int, int>, object>>> ReadSheets(string path)
        {
            var result = new List<KeyValuePair<string, Dictionary<Tuple<int, int>, object>>>();
            using (var zip = ZipFile.OpenRead(path))
            {
                XNamespace rel = "http://schemas.openxmlformats.org/package/2006/relationships";
                var targets = XDocument.Load(zip.GetEntry("xl/_rels/workbook.bin.rels").Open()).Root.Elements(rel + "Relationship")
                    .ToDictionary(r => (string)r.Attribute("Id"), r => ((string)r.Attribute("Target")).TrimStart('/').Replace("xl/", ""));
                var strings = new List<string>();
                var sst = zip.GetEntry("xl/sharedStrings.bin");
                if (sst != null)
                {
                    foreach (var record in Records(sst).Where(r => r.Key == BrtSSTItem))
                    {
                        int pos = 1;
                        strings.Add(WideString(record.Value, ref pos));
                    }
                }
                var dateStyles = DateStyles(zip.GetEntry("xl/styles.bin"));
                foreach (var record in Records(zip.GetEntry("xl/workbook.bin")).Where(r => r.Key == BrtBundleSh))
                {
                    int pos = 8;
                    string relId = WideString(record.Value, ref pos);
                    string name = WideString(record.Value, ref pos);
                    result.Add(new KeyValuePair<string, Dictionary<Tuple<int, int>, object>>(name, ReadCells(zip.GetEntry("xl/" + targets[relId]), strings, dateStyles)));
                }
            }
            return result;
        }

        private static Dictionary<Tuple<int, int>, object> ReadCells(ZipArchiveEntry sheet, List<string> strings, HashSet<int> dateStyles)
        {
            var cells = new Dictionary<Tuple<int, int>, object>();
            int row = 0, col = -1;
            foreach (var record in Records(sheet))
            {
                byte[] d = record.Value;
                int type = record.Key;
                // komórki "krótkie" (12-18) nie zapisują kolumny - to kolejna kolumna po poprzedniej komórce
                bool shortCell = type >= BrtShortBlank && type <= BrtShortIsst;
                if (type == BrtRowHdr)
                {
                    row = BitConverter.ToInt32(d, 0);
                    col = -1;
                    continue;
                }
                if (shortCell)
                {
                    type = new[] { 1, BrtCellRk, 3, BrtCellBool, BrtCellReal, BrtCellSt, BrtCellIsst }[type - BrtShortBlank];
                    col++;
                    d = new byte[4].Concat(d).ToArray();
                }
                else if (type >= 1 && type <= 11)
                    col = BitConverter.ToInt32(d, 0);
                object value;
                switch (type)
                {
                    case BrtCellRk: value = Rk(BitConverter.ToUInt32(d, 8)); break;
                    case BrtCellBool: case BrtFmlaBool: value = d[8] != 0; break;
                    case BrtCellReal: case BrtFmlaNum: value = BitConverter.ToDouble(d, 8); break;
                    case BrtCellIsst: value = strings[BitConverter.ToInt32(d, 8)]; break;
                    case BrtCellSt: case BrtFmlaString: int pos = 8; value = WideString(d, ref pos); break;
                    default: continue;
                }
                // liczba w stylu z formatem daty jest datą Excela
                if (value is double number && dateStyles.Contains(BitConverter.ToInt32(d, 4) & 0xFFFFFF))
                    value = DateTime.FromOADate(number);
                cells[Tuple.Create(row, col)] = value;
            }
            return cells;
        }

        // Numery stylów komórek (rekordy XF z listy cellXfs), których format liczby jest datą lub godziną:
        // wbudowane 14-22 i 45-47 albo własne z d, m, y, h lub s poza tekstem w cudzysłowie i [...]
        private static HashSet<int> DateStyles(ZipArchiveEntry styles)
        {
            var dates = new HashSet<int>();
            var formats = new Dictionary<int, string>();
            bool cellXfs = false;
            int xf = 0;
            foreach (var record in styles == null ? Enumerable.Empty<KeyValuePair<int, byte[]>>() : Records(styles))
            {
                if (record.Key == BrtFmt)
                {
                    int pos = 2;
                    formats[BitConverter.ToUInt16(record.Value, 0)] = WideString(record.Value, ref pos);
                }
                else if (record.Key == BrtBeginCellXFs || record.Key == BrtEndCellXFs)
                    cellXfs = record.Key == BrtBeginCellXFs;
                else if (record.Key == BrtXF && cellXfs)
                {
                    int fmt = BitConverter.ToUInt16(record.Value, 2);
                    if ((fmt >= 14 && fmt <= 22) || (fmt >= 45 && fmt <= 47)
                        || (formats.TryGetValue(fmt, out string code) && Regex.IsMatch(Regex.Replace(code, "\"[^\"]*\"|\\[[^\\]]*\\]", ""), "[dmyhs]", RegexOptions.IgnoreCase)))
                        dates.Add(xf);
                    xf++;
                }
            }
            return dates;
        }

        private static double Rk(uint rk)
        {
            double value = (rk & 2) != 0 ? (double)((int)rk >> 2) : BitConverter.Int64BitsToDouble((long)(rk & 0xFFFFFFFC) << 32);
            return (rk & 1) != 0 ? value / 100 : value;
        }

        private static string WideString(byte[] data, ref int pos)
        {
            int length = BitConverter.ToInt32(data, pos);
            pos += 4;
            if (length < 0)
                return null;
            string text = Encoding.Unicode.GetString(data, pos, length * 2);
            pos += length * 2;
            return text;
        }

        // Rekordy BIFF12: typ i rozmiar zapisane zmienną liczbą bajtów (7 bitów na bajt)
        private static IEnumerable<KeyValuePair<int, byte[]>> Records(ZipArchiveEntry entry)
        {
            var data = new MemoryStream();
            using (var stream = entry.Open())
                stream.CopyTo(data);
            data.Position = 0;
            while (data.Position < data.Length)
            {
                int type = ReadVarint(data, 2);
                int size = ReadVarint(data, 4);
                var content = new byte[size];
                data.Read(content, 0, size);
                yield return new KeyValuePair<int, byte[]>(type, content);
            }
        }

        private static int ReadVarint(Stream stream, int maxBytes)
        {
            int value = 0;
            for (int i = 0; i < maxBytes; i++)
            {
                int b = stream.ReadByte();
                value |= (b & 0x7F) << (7 * i);
                if ((b & 0x80) == 0)
                    break;
            }
            return value;
        }
    }
}
