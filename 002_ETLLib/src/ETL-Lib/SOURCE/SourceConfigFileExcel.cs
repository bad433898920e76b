/*
 * Reads one Excel sheet into a DataTable. The constructor takes DataColumns flags, an optional
 * SheetName and a required InteropAllowed flag from the section named after SourceType.
 * FillDataTable optionally converts the file to .xlsx and loads it through
 * ClosedXMLExcelToDataTable. It then removes non-data rows, drops unflagged columns and renames
 * the rest from HeaderPattern, in that order.
 */
using ETL.SOURCE;
using SRTools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Xml.Linq;

namespace ETL.SOURCE
{
    class SourceConfigFileExcel : SourceConfigFile, IImportSource
    {
        // Excel sheet name
        public string SheetName;
        public bool InteropAllowed;
        private bool[] DataColumns;

        public SourceConfigFileExcel(XDocument XML) : base(XML)
        {
            try
            {
                string sectionName = "SourceConfig" + XML.Element("Source").Element("SourceType").Value;

                List<string> stringDataColumn = new List<string>();
                foreach (XElement element in XML.Element("Source").Element(sectionName).Element("DataColumns").Elements())
                {
                    stringDataColumn.Add(element.Value);
                }
                DataColumns = new bool[stringDataColumn.Count];
                int trueCount = 0;
                for (int i = 0; i < DataColumns.Length; i++)
                {
                    if (stringDataColumn[i] == "true")
                    {
                        DataColumns[i] = true;
                        trueCount++;
                    }
                    else
                    {
                        DataColumns[i] = false;
                    }
                }

                // The number of 'true' flags must equal NbrColumns, the number of columns left
                // after getDataColumns.
                if (NbrColumns != trueCount)
                {
                    throw new Exception("Source: " + Name + ": NbrColumns != DataColumns.trueCount");
                }

                try
                {
                    // A missing SheetName element makes Element return null and Value throw,
                    // caught here as no sheet name.
                    SheetName = XML.Element("Source").Element(sectionName).Element("SheetName").Value;
                }
                catch
                {
                    SheetName = null;
                }

                // Unlike SheetName, a missing InteropAllowed element throws out of the
                // constructor.
                if (XML.Element("Source").Element(sectionName).Element("InteropAllowed").Value == "true")
                {
                    InteropAllowed = true;
                }
                else
                {
                    InteropAllowed = false;
                }
            }
            catch
            {
                throw;
            }

        }

        private OleDbConnectionStringBuilder ConnectionBuilder(String sFilePath, Boolean bHasHeader)
        {
            try
            {
                OleDbConnectionStringBuilder cnnStr = new OleDbConnectionStringBuilder();
                String header = String.Empty;
                cnnStr.DataSource = sFilePath;
                cnnStr.Provider = "Microsoft.ACE.OLEDB.12.0";
                header = "Excel 12.0;HDR=NO;IMEX=1";
                cnnStr.Add("Extended Properties", header);
                return cnnStr;
            }
            catch
            {
                throw;
            }
        }

        /* Converts source excel file to DataTable */
        public override bool FillDataTable(DataTable dTable, string sFilePath)
        {
            try
            {
                // With InteropAllowed the source file is converted by ConvertXLSBtoXLSX and the
                // .xlsx of the same name is read instead.
                if (InteropAllowed)
                {
                    ConvertXLSBtoXLSX(sFilePath);
                    sFilePath = System.IO.Path.ChangeExtension(sFilePath, ".xlsx");
                }

                // Without a sheet name the HasHeader overload is used; with one, the named sheet
                // is read.
                if (SheetName == null)
                {
                    ClosedXMLExcelToDataTable.getDataTableFromExcel(dTable, sFilePath, HasHeader);
                }
                else
                {
                    ClosedXMLExcelToDataTable.getDataTableFromExcel(dTable, sFilePath, SheetName);
                }

                SourceConfig.log.Debug("Dane zostaly wczytane do tabeli.");

                removeNotDataLines(dTable);
                // Column removal must come before renaming, because getDataTableColumnNames maps
                // HeaderPattern to columns by position once the unflagged ones are gone.
                getDataColumns(dTable);
                getDataTableColumnNames(dTable);

                return true;
            }
            catch (Exception e)
            {
                // Any failure logs a warning and returns false; the table may already hold partly
                // processed data.
                SourceConfig.log.Warn("Dane nie zostaly wczytane do tabeli: " + e.Message);
                return false;
            }
        }

        /* Removes columns that are defined as not DataColumns */
        private void getDataColumns(DataTable dTable)
        {
            try
            {
                // Walking from the last index down keeps the positions of columns not yet checked
                // stable; with flags true,false,false,true, index 2 and then 1 are removed,
                // leaving the first and fourth columns.
                for (int i = DataColumns.Length - 1; i >= 0; i--)
                {
                    if (!DataColumns[i])
                    {
                        dTable.Columns.RemoveAt(i);
                    }
                }
                SourceConfig.log.Debug("Z tabeli usunieto kolumny nie bedace DataColumns.");
            }
            catch
            {
                throw;
            }
        }

        private void getDataTableColumnNames(DataTable dt)
        {
            try
            {
                // Renames the first HeaderPattern.Length columns, stripping single quotes, so
                // "'Amount'" becomes 'Amount'.
                for (int i = 0; i < HeaderPattern.Length; i++)
                {
                    dt.Columns[i].ColumnName = HeaderPattern[i].Replace("'", "");
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
