/*
 * Reads a delimited text file into a DataTable. The constructor takes the separator and a list of
 * DataColumns flags from the section named after SourceType; the flags say which split fields are
 * kept, and their true count must equal NbrColumns. FillDataTable reads line by line and skips
 * lines IsDataLine rejects. It then checks the field count and keeps only flagged fields through
 * getDataLine. When HasHeader is set, the first data line must match the header before any row is
 * added.
 */
using ETL.SOURCE;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace ETL.SOURCE
{
    class SourceConfigFileDelimited : SourceConfigFile, IImportSource
    {
       
        protected char Separator;
        private bool[] DataColumns;

        public SourceConfigFileDelimited(XDocument XML) : base(XML)
        {
            try
            {
                string sectionName = "SourceConfig" + XML.Element("Source").Element("SourceType").Value;
                // Only the first character of the Separator element is used, so a value such as
                // ';;' splits on ';' alone; an empty value throws here.
                Separator = XML.Element("Source").Element(sectionName).Element("Separator").Value.ToCharArray()[0];

                List<string> stringDataColumn = new List<string>();
                foreach (XElement element in XML.Element("Source").Element(sectionName).Element("DataColumns").Elements())
                {
                    stringDataColumn.Add(element.Value);
                }
                DataColumns = new bool[stringDataColumn.Count];
                int trueCount = 0;
                for (int i = 0; i < DataColumns.Length; i++)
                {
                    // Only the exact text 'true' marks a kept field; 'True' or any other value
                    // marks it dropped.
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

                // With flags true,false,true the file has three fields per line, two are kept, and
                // NbrColumns must be 2.
                if (NbrColumns != trueCount)
                {
                    throw new Exception("Source: " + Name + ": NbrColumns != DataColumns.trueCount");
                }
            }
            catch
            {
                throw;
            }

        }

        private void NameDataTableColumns(DataTable dTable, String[] sHeaderPattern)
        {
            try
            {
                foreach (string header in sHeaderPattern)
                {
                    dTable.Columns.Add(header.Replace("'", ""));
                }
            }
            catch
            {
                throw;
            }
        }

        public override bool FillDataTable(DataTable dTable, string sFilePath)
        {
            try
            {
                bool onDataStart = !HasHeader;
                // Columns are named from HeaderPattern only on an empty table, so passing a table
                // that already has columns appends rows into them.
                if (dTable.Columns.Count == 0)
                {
                    NameDataTableColumns(dTable, HeaderPattern);
                }

                using (System.IO.StreamReader rd = new System.IO.StreamReader(sFilePath, System.Text.Encoding.Default))
                {
                    while (!rd.EndOfStream)
                    {
                        string line = rd.ReadLine();
                        if (IsDataLine(line))
                        {
                            // The raw field count is checked against the number of flags, not
                            // against NbrColumns.
                            if (NumberOfColumnsCheck(line.Split(this.Separator), DataColumns.Length))
                            {
                                string[] values = getDataLine(line);
                                if (onDataStart == false)
                                {
                                    // HeaderComparison sees only the kept fields, in the order
                                    // they appear in the line.
                                    if (HeaderComparison(values))
                                    {
                                        onDataStart = true;
                                    }
                                    else
                                    {
                                        // A mismatched header stops the file: the exception is
                                        // caught below and the method returns false.
                                        throw new Exception("Source: " + Name + "- złe nagłówki");
                                    }
                                }
                                else
                                {
                                    var newRow = dTable.NewRow();//Type of variable: object pointer
                                    for (int i = 0; i < values.Length; i++)
                                    {
                                        newRow[i] = values[i];
                                    }
                                    dTable.Rows.Add(newRow);
                                }
                            }
                            else
                            {
                                throw new Exception("Source: " + Name + ": wrong number of columns");
                            }
                        }
                        else
                        {
                            SourceConfig.log.Debug("Rekord nie zawiera danych - zostanie pominiety.");
                        }
                    }
                }
                SourceConfig.log.Debug("Dane zostaly wczytane do tabeli.");
                return true;
            }
            catch (Exception e)
            {
                // On any failure the method logs and returns false; rows added before the failing
                // line stay in dTable.
                SourceConfig.log.Warn("Dane NIE zostaly wczytane do tabeli: " + e.Message);
                return false;
            }
        }

        /* Removes not data columns values from line */
        private string[] getDataLine(string line)
        {
            // For 'a;b;c' with flags true,false,true this returns ['a','c'].
            string[] values = line.Split(this.Separator);
            string[] newValues = new string[HeaderPattern.Length];
            int valuesIndex = 0;
            for (int i = 0; i < DataColumns.Length; i++)
            {
                if (DataColumns[i])
                {
                    newValues[valuesIndex] = values[i];
                    valuesIndex++;
                }
            }
            return newValues;
        }

    }
}
