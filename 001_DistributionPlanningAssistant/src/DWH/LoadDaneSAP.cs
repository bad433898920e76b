/*
 * Binds LoadToDWH to the DaneSAP set. Its cleaning step trims every cell, reformats NetWeight for
 * the current culture and replaces both date columns with what Parse.parse2Date returns.
 */
using ETL;
using ETL.TransformLoad;
using SRTools;
using System;
using System.Data;
using System.Data.Entity;
using System.Globalization;




namespace DistributionPlanningAssistant.DWH
{
    class LoadDaneSAP : LoadToDWH
    {
        public LoadDaneSAP(DbContext db, ImportData importData): base(db.Set<DaneSAP>(), db, importData)
        {
        }
        protected override void dataCleaning()
        {
            foreach (DataTable dt in this.dataTables)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    var items = dr.ItemArray;
                    var i = 0;
                    foreach (var item in items)
                    {
                        dr[i] = item.ToString().Trim();
                        i++;
                    }
                    // Dots are dropped, commas become the culture's decimal separator, and the
                    // next line removes spaces. So "1.234,5" becomes "1234,5" under a comma
                    // culture or "1234.5" under a dot culture.
                    dr["NetWeight"] = dr["NetWeight"].ToString().Trim().Replace(".", "").Replace(",", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                    dr["NetWeight"] = dr["NetWeight"].ToString().Trim().Replace(" ", "");
                    dr["DeliveryDate"] = Parse.parse2Date(dr["DeliveryDate"].ToString());
                    dr["AcGIDate"] = Parse.parse2Date(dr["AcGIDate"].ToString());

                }
            }

        }
    }


}
