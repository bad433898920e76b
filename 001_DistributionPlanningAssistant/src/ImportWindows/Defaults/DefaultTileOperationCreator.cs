using System.Data.Entity;

namespace DistributionPlanningAssistant.ImportWindows.Defaults
{
    /// <summary>
    /// encja tworząca pochodną klasę od TileOperations dla modułu importów
    /// </summary>
    class DefaultTileOperationCreator : ITileOperations
    {
        /// <summary>
        /// Returns the plain TileOperations; the MD import window uses this creator.
        /// </summary>
        public ImportWindow.TileOperations GetTileOperations (ImportWindow.TileInfo Ti, ImportWindow.VM_UC_TileSet vm, DbContext db)
        {
            return new ImportWindow.TileOperations(Ti, vm, db);
        }
    }
}
