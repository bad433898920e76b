/*
 * Binds LoadToDWH to the Groupage set. Its cleaning override is empty, so no row is altered before
 * loading.
 */
namespace DistributionPlanningAssistant.DWH
{
    using System.Data.Entity;
    using ETL;
    using ETL.TransformLoad;

    class LoadGroupage : LoadToDWH
    {
        public LoadGroupage(DbContext db, ImportData importData) : base(db.Set<Groupage>(), db, importData)
        {
        }

        protected override void dataCleaning()
        {

        }
    }
}
