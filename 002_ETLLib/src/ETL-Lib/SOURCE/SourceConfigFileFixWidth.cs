/*
 * Reads a fixed-width text file into a DataTable. The constructor parses one 'start width' pair
 * per column from ColumnStartWidth, and their count must equal NbrColumns. FillDataTable names
 * columns from HeaderPattern on an empty table, skips lines IsDataLine rejects and slices each
 * data line into trimmed fields with getDataLine. When HasHeader is set, the first data line must
 * match the header before rows are added.
 */
using ETL.SOURCE;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;

namespace ETL.SOURCE
{
    class SourceConfigFileFixWidth : SourceConfigFile, IImportSource
    {
        #region Instance Variables

        //Przechowuje informacje na temat startowej szerokosci i wysokosci kolumn, 1 kolumna - odstep od początku linii 2 kolumna ilość wysokosci 3 
        protected int[,] ColumnStartWidth;
        #endregion

        public SourceConfigFileFixWidth(XDocument XML) : base(XML)
        {
            try
            {
                string sectionName = "SourceConfig" + XML.Element("Source").Element("SourceType").Value;

                List<String> stringColumnStartWidth = new List<string>();
                foreach (XElement element in XML.Element("Source").Element(sectionName).Element("ColumnStartWidth").Elements())
                {
                    stringColumnStartWidth.Add(element.Value);
                }

                // The count check runs before parsing, so a config listing too few or too many
                // pairs fails without reading any numbers.
                if (NbrColumns != stringColumnStartWidth.Count)
                {
                    throw new Exception("Source: " + Name + ": NbrColumns != ColumnStartWidth.Length");
                }

                ColumnStartWidth = new int[NbrColumns, 2];
                for (int i = 0; i < NbrColumns; i++)
                {
                    // Each entry is split on a single space; '0 10' gives start 0 and width 10,
                    // while a missing width or non-numeric text throws and the constructor fails.
                    string[] startWidth = stringColumnStartWidth[i].Split(' ');
                    ColumnStartWidth[i, 0] = Int32.Parse(startWidth[0]);
                    ColumnStartWidth[i, 1] = Int32.Parse(startWidth[1]);
                }
            }
            catch
            {
                throw;
            }

        }

        /* Wczytuje plik o stałej szerokości kolumn - każda linia danych cięta wg ColumnStartWidth (start, szerokość) */
        public override bool FillDataTable(DataTable dTable, string sFilePath)
        {
            try
            {
                // Without a header the first data line is already treated as data.
                bool onDataStart = !HasHeader;
                if (dTable.Columns.Count == 0)
                {
                    // Single quotes are stripped from header names, so "'Date'" becomes the column
                    // 'Date'.
                    foreach (string header in HeaderPattern)
                    {
                        dTable.Columns.Add(header.Replace("'", ""));
                    }
                }

                using (System.IO.StreamReader rd = new System.IO.StreamReader(sFilePath, System.Text.Encoding.Default))
                {
                    while (!rd.EndOfStream)
                    {
                        string line = rd.ReadLine();
                        if (IsDataLine(line))
                        {
                            // There is no separate field count check here; a line too short for
                            // any column throws inside getDataLine.
                            string[] values = getDataLine(line);
                            if (onDataStart == false)
                            {
                                if (HeaderComparison(values))
                                {
                                    onDataStart = true;
                                }
                                else
                                {
                                    throw new Exception("Source: " + Name + "- złe nagłówki");
                                }
                            }
                            else
                            {
                                var newRow = dTable.NewRow();
                                for (int i = 0; i < values.Length; i++)
                                {
                                    newRow[i] = values[i];
                                }
                                dTable.Rows.Add(newRow);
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
                // Any failure logs a warning and returns false; rows added before the failing line
                // stay in dTable.
                SourceConfig.log.Warn("Dane NIE zostaly wczytane do tabeli: " + e.Message);
                return false;
            }
        }

        /* Tnie linię na kolumny wg ColumnStartWidth; linia krótsza niż kolumna daje błąd liczby kolumn */
        private string[] getDataLine(string line)
        {
            string[] values = new string[NbrColumns];
            for (int i = 0; i < NbrColumns; i++)
            {
                // Each column needs start plus width characters: with pairs (0,6) and (6,5) a line
                // must be at least 11 long, and 'ABC   12345' yields 'ABC' and '12345' after
                // trimming.
                if (line.Length < ColumnStartWidth[i, 0] + ColumnStartWidth[i, 1])
                {
                    throw new Exception("Source: " + Name + ": wrong number of columns");
                }
                values[i] = line.Substring(ColumnStartWidth[i, 0], ColumnStartWidth[i, 1]).Trim();
            }
            return values;
        }
    }
}
