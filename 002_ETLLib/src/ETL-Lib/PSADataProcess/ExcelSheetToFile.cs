using ClosedXML.Excel;
using System;
using System.IO;

namespace ETL.PSADataProcess
{
    // Rozdziela skoroszyt wieloarkuszowy na małe pliki - jeden arkusz w jednym pliku
    class ExcelSheetToFile
    {
        private XLWorkbook workbook;

        public void openWorkBook(string path)
        {
            workbook = new XLWorkbook(path);
        }

        // Zapisuje arkusz sheetName do nowego pliku w targetDir, zwraca nazwę pliku (pasującą do maski configName*.xlsx)
        public string extractExcelSheetToFile(string sheetName, string configName, string targetDir)
        {
            string fileName = configName + "_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmssfff") + ".xlsx";
            using (var smallWorkbook = new XLWorkbook())
            {
                workbook.Worksheet(sheetName).CopyTo(smallWorkbook, sheetName);
                smallWorkbook.SaveAs(Path.Combine(targetDir, fileName));
            }
            return fileName;
        }

        public void closeWorkbook()
        {
            workbook.Dispose();
        }
    }
}
