// Zastępstwo (stand-in) programu Excel: Excel jest programem-gospodarzem i nie działa poza Windows.
// Zawiera tylko elementy wołane przez ETL-Lib (ConvertXLSBtoXLSX): otwarcie skoroszytu .xlsb
// i zapis jako .xlsx - odczyt przez ExcelDataReader, zapis przez ClosedXML.
using System;
using System.IO;
using System.Text;
using ClosedXML.Excel;
using ExcelDataReader;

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
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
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
            using (var stream = File.Open(path, FileMode.Open, FileAccess.Read))
            using (var reader = ExcelReaderFactory.CreateReader(stream))
            using (var wb = new XLWorkbook())
            {
                do
                {
                    var ws = wb.Worksheets.Add(reader.Name);
                    int row = 1;
                    while (reader.Read())
                    {
                        for (int col = 0; col < reader.FieldCount; col++)
                        {
                            object value = reader.GetValue(col);
                            if (value != null)
                            {
                                ws.Cell(row, col + 1).Value = value;
                            }
                        }
                        row++;
                    }
                } while (reader.NextResult());
                wb.SaveAs(Filename);
            }
        }

        public void Close()
        {
        }
    }
}
