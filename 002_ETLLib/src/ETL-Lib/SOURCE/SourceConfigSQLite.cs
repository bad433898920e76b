/*
 * A SQLite source that only reads its SQLcostam element, from the section named after SourceType,
 * at construction; getDataSet, getDataTable and GetPSAHeaders return null and getHeaderPattern
 * returns an empty array, so it supplies no data.
 */
using System.Collections.Generic;
using System.Data;
using System.Xml.Linq;

namespace ETL.SOURCE
{
    class SourceConfigSQLite : SourceConfig, IImportSource
    {

        #region Instance Variables

        protected string SQLcostam;

        #endregion

        //Constructor
        public SourceConfigSQLite(XDocument XML) : base(XML)
        {
            try
            {
                string sectionName = "SourceConfig" + XML.Element("Source").Element("SourceType").Value;
                // A missing element throws here and the exception is rethrown out of the
                // constructor.
                SQLcostam = XML.Element("Source").Element(sectionName).Element("SQLcostam").Value;
            }
            catch
            {
                throw;
            }

        }


        public DataSet getDataSet()
        {

            return null;
        }

        public DataTable getDataTable()
        {

            return null;
        }

        public string[] getHeaderPattern()
        {
            return new string[] { };
        }

        public List<PSAHeader> GetPSAHeaders()
        {
            return null;

        }
    }
}
