/*
 * Runs the two actions behind a tile's buttons. ProcessData imports the tile's configs into the
 * PSA tables, then has the view model reload the table and refresh its figures. ManageData opens
 * the table grid as a modal dialog, read-only for tiles without a config.
 */
using System.Data.Entity;

namespace ImportWindow
{
    public class TileOperations
    {
        protected TileInfo _Ti;
        protected DbContext _db;
        protected VM_UC_TileSet _vm;

        public TileOperations(TileInfo Ti, VM_UC_TileSet vm, DbContext db)
        {
            _Ti = Ti;
            _vm = vm;
            _db = db;
        }

        public virtual void ProcessData()
        {
            ETL.ImportData importData = new ETL.ImportData(_vm.Config.ETLConfigName);
            importData.MarkClickedConfigs(_Ti.Configs);
            importData.LoadDataToPSA();
            _vm.switchingConfigs(_Ti);
        }

        public virtual void ManageData()
        {
            DataWindow dataWindow = new DataWindow(_Ti, _vm, _db);
            dataWindow.dgViewdata.IsReadOnly = !_Ti.IsEditable;
            dataWindow.ShowDialog();
        }
    }
}
