/*
 * Binds LoadToDWH to the DistanceMatrix set. For each row, the cleaning step strips one leading
 * zero from long DepartureSapID values, converts Distance to the current decimal separator and
 * rewrites LastChangeDate as a short date string or as empty text.
 */
using ETL;
using ETL.TransformLoad;
using SRTools;
using System;
using System.Data;
using System.Data.Entity;
using System.Globalization;
using System.Linq;




namespace DistributionPlanningAssistant.DWH
{
    class LoadDistanceMatrix : LoadToDWH
    {
        public LoadDistanceMatrix(DbContext db, ImportData importData) : base(db.Set<DistanceMatrix>(), db, importData)
        {
        }
        protected override void dataCleaning()
        {
            foreach (DataTable dt in this.dataTables)
            {
                // The separator is read once per table, and DotDecimals only records whether it is
                // a dot.
                string NumberSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                bool DotDecimals;
                if (NumberSeparator == ".")
                    DotDecimals = true;
                else
                    DotDecimals = false;
                foreach (DataRow dr in dt.Rows)
                {
                    string DepartureSapID = dr["DepartureSapID"].ToString().Trim();
                    // Same rule as in LoadCennikKM: only trimmed values over three characters that
                    // start with "0" lose that one zero.
                    if (DepartureSapID.Length > 3)
                    {
                        if (DepartureSapID.StartsWith("0"))
                        {
                            DepartureSapID = DepartureSapID.Substring(1);
                            dr["DepartureSapID"] = DepartureSapID;
                        }

                    }
                    string dist = dr["Distance"].ToString().Trim();
                    // If the separator is already present, the cell stays as read. Otherwise
                    // "12,5" becomes "12.5" under a dot culture, and "12.5" becomes "12,5" under a
                    // comma culture.
                    if (!dist.Contains(NumberSeparator))
                    {
                        if (DotDecimals)
                            dist = dist.Replace(",", NumberSeparator);
                        else
                            dist = dist.Replace(".", NumberSeparator);
                        dr["Distance"] = dist;
                    }

                    // A null result is stored as empty text. Other dates go through
                    // ToShortDateString, so the stored text follows the current culture.
                    var time = Parse.parse2Date(dr["LastChangeDate"].ToString().Trim());
                    if (time == null)
                        dr["LastChangeDate"] = string.Empty;
                    else
                        dr["LastChangeDate"] = time.Value.ToShortDateString();
                }
            }
        }
    }
}
