/*
 * Factory contract that builds the TileOperations for a tile, its view model and a context.
 */
using System.Data.Entity;

namespace DistributionPlanningAssistant.ImportWindows.Defaults
{
    public interface ITileOperations
    {
        ImportWindow.TileOperations GetTileOperations(ImportWindow.TileInfo Ti, ImportWindow.VM_UC_TileSet vm, DbContext db);
    }
}
