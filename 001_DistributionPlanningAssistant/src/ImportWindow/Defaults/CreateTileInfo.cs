/*
 * Builds one import tile per database table known to the context. CreateTileInfos reads the table
 * names from the storage model and pairs each table with the source configs whose SourceName
 * equals it. It also fills in the row count and the latest PSA_TIMESTAMP. CreateUCTile then wraps
 * each TileInfo in a UC_ImportTile whose TileOperations come from the injected factory. The
 * DbContext is taken once in the constructor and handed to every tile, so all tiles share it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using DistributionPlanningAssistant.DWH;
using ETL;
using System.Data.Entity;
using System.Reflection;
using System.Data.Entity.Infrastructure;

namespace ImportWindow
{
    public class CreateTileInfo
    {
        DbContext db;
        DistributionPlanningAssistant.ImportWindows.Defaults.ITileOperations _OperationsCreator;

        public CreateTileInfo(GetContext context, DistributionPlanningAssistant.ImportWindows.Defaults.ITileOperations OperationsCreator)
        {
            db = context.GetDbContext();
            _OperationsCreator = OperationsCreator;
        }

        public List<UC_ImportTile> GetTileInfo(List<SourceInfo> ConfigList, VM_UC_TileSet vm)
        {
            // Table information is gathered first and the controls are built from it; vm is passed
            // through so each tile's operations can call back into it.
            return CreateUCTile(CreateTileInfos(ConfigList), vm);
        }

        protected virtual List<TileInfo> CreateTileInfos(List<SourceInfo> ConfigList)
        {
            var tilesInfo = new List<TileInfo>();

            foreach (var tableName in getTableNames(db))
            {
                var Ti = new TileInfo();

                Ti.Configs = new List<SourceInfo>();

                // The entity class is looked up by simple name in this assembly, so it must be
                // named exactly like the table; if several types share the name, the first one
                // found is used.
                Type tableNameType = Assembly.GetExecutingAssembly().GetTypes().FirstOrDefault(t => t.Name == tableName);
                DbSet tile = db.Set(tableNameType);

                foreach (var config in ConfigList)
                {
                    // A table matching several configs collects all of them: two configs with
                    // SourceName "Sales" give one Sales tile with Configs.Count == 2, and the
                    // other fields are just set again.
                    if (tableName == config.SourceName)
                    {
                        Ti.IsFromSource = true;
                        Ti.Configs.Add(config);
                        Ti.TableName = tableName;
                        Ti.IsEditable = true;
                        Ti.TileDbSet = tile;
                        Ti.NoRecords = getNoRecords(tableName);
                        Ti.LoadDate = getLoadDate(tableName);
                    }
                }
                // Tables with no matching config become read-only tiles, and their Configs is null
                // rather than an empty list.
                if (Ti.Configs.Count == 0)
                {
                    Ti.IsFromSource = false;
                    Ti.Configs = null;
                    Ti.TableName = tableName;
                    Ti.IsEditable = false;
                    Ti.TileDbSet = tile;
                    Ti.NoRecords = getNoRecords(tableName);
                    Ti.LoadDate = getLoadDate(tableName);
                }
                tilesInfo.Add(Ti);
            }
            return tilesInfo;
        }

        protected virtual List<UC_ImportTile> CreateUCTile(List<TileInfo> tileInfos, VM_UC_TileSet vm)
        {
            var UCImportTile = new List<UC_ImportTile>();

            foreach (TileInfo item in tileInfos)
            {
                TileOperations tileOperations = _OperationsCreator.GetTileOperations(item, vm, db);
                UC_ImportTile tile = new UC_ImportTile(tileOperations);
                tile.DataContext = item;

                UCImportTile.Add(tile);
            }

            return UCImportTile;
        }

        private List<string> getTableNames(DbContext db)
        {
            var tableNames = new List<string>();

            // Entity sets come from the storage (SSpace) model, which describes database tables.
            // Single requires exactly one entity container. A set is kept only when it has no Type
            // property or its Type reads "Tables".
            foreach (var entitySet in ((IObjectContextAdapter)db).ObjectContext.MetadataWorkspace
                                        .GetItemCollection(System.Data.Entity.Core.Metadata.Edm.DataSpace.SSpace)
                                        .GetItems<System.Data.Entity.Core.Metadata.Edm.EntityContainer>().Single().BaseEntitySets
                                        .OfType<System.Data.Entity.Core.Metadata.Edm.EntitySet>()
                                        .Where(s => !s.MetadataProperties.Contains("Type") || s.MetadataProperties["Type"].ToString() == "Tables"))
            {

                // Find the storage entity set (table) that the entity is mapped
                string tableName = entitySet.MetadataProperties.Contains("Table") && entitySet.MetadataProperties["Table"].Value != null ? entitySet.MetadataProperties["Table"].Value.ToString() : entitySet.Name;
                // Names are added in the order the storage model lists them, which is also the
                // order in which the tiles are laid out.
                tableNames.Add(tableName);
            }

            return tableNames;
        }

        private static string QuoteTableName(string tableName)
        {
            // The name is wrapped in square brackets and each closing bracket inside it is
            // doubled, so "a]b" becomes "[a]]b]" and null becomes "[]".
            return "[" + (tableName ?? string.Empty).Replace("]", "]]") + "]";
        }

        public DateTime? getLoadDate(string tableName)
        {
            string query = "SELECT PSA_TIMESTAMP FROM " + QuoteTableName(tableName) + " ORDER BY PSA_TIMESTAMP DESC";
            DateTime? ic;
            // Sorting newest first and taking First gives the latest load time. Any failure is
            // turned into a null date, such as an empty table with no row for First or a table
            // without a PSA_TIMESTAMP column.
            try
            {
                ic = db.Database.SqlQuery<DateTime>(query).First();
            }
            catch { ic = null; }
            return ic;
        }

        public int getNoRecords(string tableName)
        {
            string query = "SELECT COUNT(*) FROM " + QuoteTableName(tableName);
            // COUNT(*) yields exactly one row; unlike getLoadDate, errors here are not caught and
            // reach the caller.
            return db.Database.SqlQuery<int>(query).First();
        }

    }

}
