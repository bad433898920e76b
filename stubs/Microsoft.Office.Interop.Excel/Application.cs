// Zastępstwo (stand-in) programu Excel: Excel jest programem-gospodarzem i nie działa poza Windows.
// Zawiera tylko elementy wołane przez ETL-Lib (ConvertXLSBtoXLSX): otwarcie skoroszytu .xlsb
// i zapis jako .xlsx - odczyt przez XlsbReader (ExcelDataReader 3.6.0, jedyna udostępniona wersja, nie czyta .xlsb),
// zapis przez ClosedXML.
using System;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlFileFormat
    {
        xlOpenXMLWorkbook = 51
    }

    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks();
        }

        public Workbooks Workbooks { get; }

        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        public Workbook Open(string Filename)
        {
            return new Workbook(Filename);
        }
    }

    public interface _Workbook
    {
        void SaveAs(string Filename, XlFileFormat FileFormat);
        void Close();
    }

    public class Workbook : _Workbook
    {
        private readonly string path;

        public Workbook(string path)
        {
            this.path = path;
        }

        // Przepisuje każdy arkusz (wartości komórek) do nowego skoroszytu .xlsx
        public void SaveAs(string Filename, XlFileFormat FileFormat)
        {
            using (var wb = new XLWorkbook())
            {
                foreach (var sheet in XlsbReader.ReadSheets(path))
                {
                    var ws = wb.Worksheets.Add(sheet.Key);
                    foreach (var cell in sheet.Value)
                    {
                        // tekst zostaje tekstem (apostrof), także gdy wygląda jak liczba, np. "0100200"
                        ws.Cell(cell.Key.Item1 + 1, cell.Key.Item2 + 1).Value = cell.Value is string text ? "'" + text : cell.Value;
                    }
                }
                wb.SaveAs(Filename);
            }
        }

        public void Close()
        {
        }
    }
}
