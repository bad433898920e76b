using System;
using System.Data;
using ClosedXML.Excel;

namespace SRTools
{
    public static class ClosedXMLExcelToDataTable
    {
        // Pierwszy arkusz pliku; przy hasHeader pierwszy wiersz daje nazwy kolumn
        public static void getDataTableFromExcel(DataTable dt, string path, bool hasHeader)
        {
            using (var wb = new XLWorkbook(path))
            {
                fillDataTable(dt, wb.Worksheet(1), hasHeader);
            }
        }

        // Arkusz o podanej nazwie, pierwszy wiersz jest nagłówkiem
        public static void getDataTableFromExcel(DataTable dt, string path, string sheetName)
        {
            using (var wb = new XLWorkbook(path))
            {
                fillDataTable(dt, wb.Worksheet(sheetName), true);
            }
        }

        // Kolumna dla każdej używanej kolumny, wiersz dla każdego wiersza danych, wartość komórki jako tekst w bieżącej kulturze
        private static void fillDataTable(DataTable dt, IXLWorksheet ws, bool hasHeader)
        {
            IXLRange range = ws.RangeUsed();
            if (range == null)
            {
                return;
            }
            int columnCount = range.ColumnCount();
            for (int c = 1; c <= columnCount; c++)
            {
                string name = hasHeader ? range.Cell(1, c).GetFormattedString() : string.Empty;
                dt.Columns.Add(name == string.Empty || dt.Columns.Contains(name) ? "Column" + c : name);
            }
            for (int r = hasHeader ? 2 : 1; r <= range.RowCount(); r++)
            {
                DataRow row = dt.NewRow();
                for (int c = 1; c <= columnCount; c++)
                {
                    row[c - 1] = Convert.ToString(range.Cell(r, c).Value);
                }
                dt.Rows.Add(row);
            }
        }
    }
}
