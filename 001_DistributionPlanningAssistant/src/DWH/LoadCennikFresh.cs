/*
 * Binds LoadToDWH to the context's CennikFresh set. The cleaning step does nothing, so imported
 * rows pass through unchanged.
 */
using ETL;
using ETL.TransformLoad;
using System.Data.Entity;





namespace DistributionPlanningAssistant.DWH
{
    class LoadCennikFresh : LoadToDWH
    {
        public LoadCennikFresh(DbContext db, ImportData importData): base(db.Set<CennikFresh>(), db, importData)
        {
        }
        protected override void dataCleaning()
        {
        }
    }


}
