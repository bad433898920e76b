/*
 * Binds LoadToDWH to the GeneralMD set with an empty cleaning step, so imported rows pass through
 * unchanged.
 */
using ETL;
using ETL.TransformLoad;
using System.Data.Entity;





namespace DistributionPlanningAssistant.DWH
{
    class LoadGeneralMD : LoadToDWH
    {
        public LoadGeneralMD(DbContext db, ImportData importData): base(db.Set<GeneralMD>(), db, importData)
        {
        }
        protected override void dataCleaning()
        {
        }
    }


}
