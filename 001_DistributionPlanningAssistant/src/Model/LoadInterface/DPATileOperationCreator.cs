/*
 * Chooses how a tile processes its data. DaneHIP and DaneSAP tiles get the base TileOperations,
 * and every other table gets SyncFromMDOperations. That subclass replaces the whole local table
 * with a full copy of the same table from MDdb inside one transaction, then marks the tile as up
 * to date.
 */
using ImportWindow;
using DistributionPlanningAssistant.ImportWindows.Defaults;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Data.Entity;
using DistributionPlanningAssistant.DWH;


namespace DistributionPlanningAssistant.Model.LoadInterface
{
    public class DPATileOperationCreator : ITileOperations
    {
        public TileOperations GetTileOperations(TileInfo Ti, VM_UC_TileSet vm, DbContext db)
        {
            TileOperations result;
            if (Ti.TableName == nameof(DaneHIP) || Ti.TableName == nameof(DaneSAP))
            {
                result = new TileOperations(Ti, vm, db);
            }
            else
            {
                result = new SyncFromMDOperations(Ti, vm, db);
            }
            return result;
        }
    }
    class SyncFromMDOperations:TileOperations
    {
        public SyncFromMDOperations(TileInfo Ti, VM_UC_TileSet vm, DbContext db) : base(Ti, vm, db)
        {
        }

        /// <summary>
        /// Resolves the entity type by name in the DistributionPlanningAssistant.DWH namespace, so
        /// TableName must match that class name. It deletes all local rows, loads every MD row,
        /// saves and commits, and only then updates the tile's count, text and flag.
        /// </summary>
        public async override void ProcessData()
        {
            string table = _Ti.TableName;
            Type tableType = Type.GetType("DistributionPlanningAssistant.DWH."+table);
            using (MDdb mdDb = new MDdb())
            using (var transaction = _db.Database.BeginTransaction())
            {
                // The name is wrapped in brackets with any ']' doubled, so SQL reads it as a
                // single identifier.
                _db.Database.ExecuteSqlCommand("Delete from [" + table.Replace("]", "]]") + "];");
                List<Object> listAll = await mdDb.Set(tableType).ToListAsync();
                _db.Set(tableType).AddRange(listAll);
                _db.SaveChanges();
                transaction.Commit();
                _Ti.NoRecords = listAll.Count();
                _Ti.Text = "Dane aktualne";
                _Ti.IsFromSource = false;
            }
        }

        public override void ManageData()
        {
            base.ManageData();
        }
    }
}
