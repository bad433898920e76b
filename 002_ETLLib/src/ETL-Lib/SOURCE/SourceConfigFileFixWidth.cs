using ETL.SOURCE;
using System;
using System.Collections.Generic;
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
                foreach (XElement element in XML.Element("Source").Element(sectionName).Element("ColumnStartWidth").Nodes())
                {
                    stringColumnStartWidth.Add(element.Value);
                }

                if (NbrColumns != stringColumnStartWidth.Count)
                {
                    throw new Exception("Source: " + Name + ": NbrColumns != ColumnStartWidth.Length");
                }

                ColumnStartWidth = new int[NbrColumns, 2];
                for (int i = 0; i < NbrColumns; i++)
                {
                    string[] ennumber = stringColumnStartWidth[i].Split(' ');
                    ColumnStartWidth[i, 0] = Int32.Parse(ennumber[0]);
                    ColumnStartWidth[i, 1] = Int32.Parse(ennumber[1]);
                }
            }
            catch
            {
                throw;
            }

        }
    }
}
