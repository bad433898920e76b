/*
 * Binds LoadToDWH to the MD_PLOD set with a cleaning override that leaves every imported row
 * unchanged.
 */
namespace DistributionPlanningAssistant.DWH
{
    using System.Data.Entity;
    using ETL;
    using ETL.TransformLoad;

    class LoadMD_PLOD : LoadToDWH
    {
        public LoadMD_PLOD(DbContext db, ImportData importData) : base(db.Set<MD_PLOD>(), db, importData)
        {
        }

        protected override void dataCleaning()
        {
            
        }
    }
}
