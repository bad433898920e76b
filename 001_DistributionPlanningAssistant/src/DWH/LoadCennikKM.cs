/*
 * Binds LoadToDWH to the CennikKM set, and its cleaning step edits StartSAP in place in the loaded
 * data tables.
 */
using ETL;
using ETL.TransformLoad;
using System;
using System.Data;
using System.Data.Entity;





namespace DistributionPlanningAssistant.DWH
{
    class LoadCennikKM : LoadToDWH
    {
        public LoadCennikKM(DbContext db, ImportData importData): base(db.Set<CennikKM>(), db, importData)
        {
        }
        protected override void dataCleaning()
        {
            foreach (DataTable dt in this.dataTables)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    var StartSAP = dr["StartSAP"].ToString().Trim();
                    // Only trimmed values longer than three characters lose one leading zero, so
                    // "0123" becomes "123" while "012" stays. A row is written back only when a
                    // zero is removed, so other values keep their spaces.
                    if (StartSAP.Length > 3)
                    {
                        if (StartSAP.StartsWith("0"))
                        {
                            StartSAP = StartSAP.Substring(1);
                            dr["StartSAP"] = StartSAP;
                        }
                    }
                }
            }
        }
    }


}
