/*
 * Binds LoadToDWH to the DaneHIP set and rewrites every row of the loaded tables. Double quotes
 * are stripped from all cells, Preformatting becomes "true" or "false", and WarehouseID becomes
 * one of two codes.
 */
using ETL;
using ETL.TransformLoad;
using System;
using System.Data;
using System.Data.Entity;





namespace DistributionPlanningAssistant.DWH
{
    class LoadDaneHIP : LoadToDWH
    {
        public LoadDaneHIP(DbContext db, ImportData importData): base(db.Set<DaneHIP>(), db, importData)
        {
        }
        protected override void dataCleaning()
        {
            foreach (DataTable dt in this.dataTables)
            {
                foreach (DataRow dr in dt.Rows)
                {

                    // ItemArray is copied, edited and assigned back, so all cells are set at once.
                    // Each cell becomes a string, and DBNull becomes an empty string.
                    var items = dr.ItemArray;
                    for (var i = 0; i < items.Length; i++)
                    {
                        items[i] = items[i].ToString().Replace("\"", String.Empty);
                    }

                    dr.ItemArray = items;
                    // Any value other than "tak", including an empty one, maps to "false".
                    if (dr["Preformatting"].ToString().ToLower().Trim() == "tak")
                    {
                        dr["Preformatting"] = "true";
                    }
                    else
                    {
                        dr["Preformatting"] = "false";
                    }

                    // Lowercased and trimmed first, so " Chorzów " maps to "694"; every other
                    // value maps to "994".
                    if (dr["WarehouseID"].ToString().ToLower().Trim() == "chorzów")
                    {
                        dr["WarehouseID"] = "694";
                    }
                    else
                    {
                        dr["WarehouseID"] = "994";
                    }
                }
            }
        }
    }


}
