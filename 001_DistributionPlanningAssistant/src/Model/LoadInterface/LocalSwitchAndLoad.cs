/*
 * Runs the loader for a locally imported configuration: DaneHIP or DaneSAP, each through its
 * LoadToDWH subclass. Afterwards it always calls deletePSADB on the import data, including for
 * names matching neither case.
 */
using ImportWindow;
using ETL;
using ETL.TransformLoad;
using System.Data.Entity;
using DistributionPlanningAssistant.DWH;
using log4net;

namespace DistributionPlanningAssistant.Model.LoadInterface
{
    class LocalSwitchAndLoad : ILoadClass
    {
        public void SwitchAndLoad(string ConfigName, DbContext db, ImportData importData)
        {
            switch (ConfigName)
            {
                case nameof(DaneHIP):

                    LoadToDWH hip = new LoadDaneHIP(db, importData);
                    hip.importToDWH();
                    break;
                case nameof(DaneSAP):
                    LoadToDWH Sap = new LoadDaneSAP(db, importData);
                    Sap.importToDWH();
                    break;
            }
            importData.deletePSADB();
        }
    }
}
