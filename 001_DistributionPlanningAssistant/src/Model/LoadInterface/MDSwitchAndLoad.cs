/*
 * Maps each master-data configuration name to its loader class and runs importToDWH on it. The six
 * names are the same tables that CreateTileInfoDPA compares and SyncFromMDOperations copies. An
 * unmatched name does nothing, and unlike LocalSwitchAndLoad this switch does not call deletePSADB
 * afterwards.
 */
using System.Data.Entity;
using ImportWindow;
using ETL;
using DistributionPlanningAssistant.DWH;

namespace DistributionPlanningAssistant.Model.LoadInterface
{
    class MDSwitchAndLoad : ILoadClass
    {
        public void SwitchAndLoad(string ConfigName, DbContext db, ImportData importData)
        {
            switch (ConfigName)
            {
                case nameof(CennikFresh):

                    new LoadCennikFresh(db, importData).importToDWH();
                    break;
                case nameof(CennikKM):

                    new LoadCennikKM(db, importData).importToDWH();
                    break;
                case nameof(DistanceMatrix):

                    new LoadDistanceMatrix(db, importData).importToDWH();
                    break;
                case nameof(GeneralMD):

                    new LoadGeneralMD(db, importData).importToDWH();
                    break;
                case nameof(Groupage):

                    new LoadGroupage(db, importData).importToDWH();
                    break;
                case nameof(MD_PLOD):

                    new LoadMD_PLOD(db, importData).importToDWH();
                    break;
            }
        }
    }
}
