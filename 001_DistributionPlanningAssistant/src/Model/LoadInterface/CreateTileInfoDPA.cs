/*
 * Extends the base tile creation so each master-data tile shows whether the local database copy
 * still matches the MD database. After the base class builds the tiles, each tile not already
 * flagged IsFromSource is checked by hasDifferentData. That method compares the row count and the
 * newest PSA_TIMESTAMP of the same table in MDdb and LocalDB. On a mismatch the tile is flagged
 * IsFromSource and its button is relabelled "Sync from MD", which SyncFromMDOperations later
 * clears after copying. The result travels in the small DifferenceInfo holder, and an
 * EntityException becomes a "no difference" result with a connection message.
 */
using ETL;
using ImportWindow;
using DistributionPlanningAssistant.DWH;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Data.Entity.Infrastructure;

namespace DistributionPlanningAssistant.Model.LoadInterface
{
    public class CreateTileInfoDPA : CreateTileInfo
    {
        public CreateTileInfoDPA(GetContext context, ImportWindows.Defaults.ITileOperations OperationCreator) : base(context, OperationCreator)
        {
        }

        /// <summary>
        /// Lets the base class build the controls first, then decorates each one. The cast below
        /// relies on every control's DataContext being its TileInfo; any other type throws
        /// InvalidCastException.
        /// </summary>
        protected override List<UC_ImportTile> CreateUCTile(List<TileInfo> tileInfos, VM_UC_TileSet vm)
        {
            List<UC_ImportTile> ucs = base.CreateUCTile(tileInfos, vm);
            foreach (UC_ImportTile UC in ucs)
            {
                TileInfo ti = (TileInfo)UC.DataContext;
                // Every tile's Info text turns ForestGreen, including tiles that skip the check
                // below.
                UC.Info.Foreground = Brushes.ForestGreen;
                // Tiles already flagged IsFromSource skip the database query and keep their
                // current text and button label.
                if (ti.IsFromSource == false)
                {
                    DifferenceInfo ind = hasDifferentData(ti.TableName);
                    if (ind.HasDifferentData)
                    {
                        // The flag stays set until SyncFromMDOperations.ProcessData resets it to
                        // false after a successful copy, so later rebuilds skip the recheck until
                        // then.
                        ti.IsFromSource = true;
                        UC.btn_ProcessData.Content = "Sync from MD";
                    }
                    // The text is set whether or not a difference was found, so the tile shows
                    // either "Dane aktualne", "Wymaga Aktualizacji" or the connection message.
                    ti.Text = ind.Info;
                }
            }
            return ucs;
        }

        /// <summary>
        /// Opens both databases and fills index 0 of each array from MDdb and index 1 from LocalDB
        /// for the one table whose entity name matches. A name matching none of the six blocks
        /// leaves counts at 0 and timestamps null on both sides, so no difference is reported.
        /// </summary>
        private DifferenceInfo hasDifferentData(string table)
        {
            bool hasDifferences = false;
            string info = "Dane aktualne";
            DateTime?[] TimeStamps = new DateTime?[2];
            int[] Counts = new int[2];
            try
            {
                    // Both contexts live only for this comparison and are disposed when the block
                    // ends, even if a query throws.
                    using (MDdb mdDb = new MDdb())
                    using (LocalDB db = new LocalDB())
                    {
                        // Each block keys on the entity type name via nameof, so the tile's
                        // TableName must equal the class name exactly. At most one block can match
                        // a given string.
                        if (table == nameof(CennikFresh))
                        {
                            DbSet<CennikFresh> mdTable = mdDb.CennikFreshes;
                            DbSet<CennikFresh> localTable = db.CennikFreshes;
                            Counts[0] = mdTable.Count();
                            // Max runs only when the table has rows; an empty table records
                            // DateTime.MinValue instead. If both sides are empty, 0 == 0 and
                            // MinValue == MinValue, so no update is flagged.
                            if (Counts[0] > 0)
                            {
                                TimeStamps[0] = mdTable.Max(r => r.PSA_TIMESTAMP);


                            }
                            else
                            {
                                TimeStamps[0] = DateTime.MinValue;
                            }
                            Counts[1] = localTable.Count();
                            if (Counts[1] > 0)
                            {

                                TimeStamps[1] = localTable.Max(r => r.PSA_TIMESTAMP);
                            }
                            else
                            {
                                TimeStamps[1] = DateTime.MinValue;
                            }
                        }
                        // Same count-then-newest-timestamp pattern as the block above, for
                        // CennikKM.
                        if (table == nameof(CennikKM))
                        {
                            DbSet<CennikKM> mdTable = mdDb.CennikKMs;
                            DbSet<CennikKM> localTable = db.CennikKMs;
                            Counts[0] = mdTable.Count();
                            if (Counts[0] > 0)
                            {
                                TimeStamps[0] = mdTable.Max(r => r.PSA_TIMESTAMP);
                            }
                            else
                            {
                                TimeStamps[0] = DateTime.MinValue;
                            }
                            Counts[1] = localTable.Count();
                            if (Counts[1] > 0)
                            {
                                TimeStamps[1] = localTable.Max(r => r.PSA_TIMESTAMP);
                            }
                            else
                            {
                                TimeStamps[1] = DateTime.MinValue;
                            }
                        }
                        // Same pattern, for DistanceMatrix.
                        if (table == nameof(DistanceMatrix))
                        {
                            DbSet<DistanceMatrix> mdTable = mdDb.DistanceMatrices;
                            DbSet<DistanceMatrix> localTable = db.DistanceMatrices;
                            Counts[0] = mdTable.Count();
                            if (Counts[0] > 0)
                            {
                                TimeStamps[0] = mdTable.Max(r => r.PSA_TIMESTAMP);
                            }
                            else
                            {
                                TimeStamps[0] = DateTime.MinValue;
                            }
                            Counts[1] = localTable.Count();
                            if (Counts[1] > 0)
                            {
                                TimeStamps[1] = localTable.Max(r => r.PSA_TIMESTAMP);
                            }
                            else
                            {
                                TimeStamps[1] = DateTime.MinValue;
                            }
                        }
                        // Same pattern, for GeneralMD.
                        if (table == nameof(GeneralMD))
                        {
                            DbSet<GeneralMD> mdTable = mdDb.GeneralMDs;
                            DbSet<GeneralMD> localTable = db.GeneralMDs;
                            Counts[0] = mdTable.Count();
                            if (Counts[0] > 0)
                            {
                                TimeStamps[0] = mdTable.Max(r => r.PSA_TIMESTAMP);
                            }
                            else
                            {
                                TimeStamps[0] = DateTime.MinValue;
                            }
                            Counts[1] = localTable.Count();
                            if (Counts[1] > 0)
                            {
                                TimeStamps[1] = localTable.Max(r => r.PSA_TIMESTAMP);
                            }
                            else
                            {
                                TimeStamps[1] = DateTime.MinValue;
                            }
                        }
                        // Same pattern, for Groupage.
                        if (table == nameof(Groupage))
                        {

                            DbSet<Groupage> mdTable = mdDb.Groupages;
                            DbSet<Groupage> localTable = db.Groupages;
                            Counts[0] = mdTable.Count();
                            if (Counts[0] > 0)
                            {
                                TimeStamps[0] = mdTable.Max(r => r.PSA_TIMESTAMP);
                            }
                            else
                            {
                                TimeStamps[0] = DateTime.MinValue;
                            }
                            Counts[1] = localTable.Count();
                            if (Counts[1] > 0)
                            {
                                TimeStamps[1] = localTable.Max(r => r.PSA_TIMESTAMP);
                            }
                            else
                            {
                                TimeStamps[1] = DateTime.MinValue;
                            }
                        }
                        // Same pattern, for MD_PLOD.
                        if (table == nameof(MD_PLOD))
                        {
                            DbSet<MD_PLOD> mdTable = mdDb.MD_PLOD;
                            DbSet<MD_PLOD> localTable = db.MD_PLOD;
                            Counts[0] = mdTable.Count();
                            if (Counts[0] > 0)
                            {
                                TimeStamps[0] = mdTable.Max(r => r.PSA_TIMESTAMP);
                            }
                            else
                            {
                                TimeStamps[0] = DateTime.MinValue;
                            }
                            Counts[1] = localTable.Count();
                            if (Counts[1] > 0)
                            {
                                TimeStamps[1] = localTable.Max(r => r.PSA_TIMESTAMP);
                            }
                            else
                            {
                                TimeStamps[1] = DateTime.MinValue;
                            }
                        }
                        // Either mismatch is enough to flag an update. With 500 rows on both sides
                        // but a newer MD timestamp, the timestamps differ and an update is
                        // flagged. With equal timestamps but 500 MD rows against 480 local rows,
                        // the counts differ and an update is flagged.
                        if (Counts[0] != Counts[1] || TimeStamps[0] != TimeStamps[1])
                        {
                            hasDifferences = true;
                            info = "Wymaga Aktualizacji";
                        }
                    }
            }
            catch (EntityException)
            {
                // Only EntityException is caught here; other exceptions propagate to CreateUCTile.
                // An unreachable database is treated as "no difference", so the tile does not
                // offer a sync.
                hasDifferences = false;
                info = "Can not connect to Databases";
            }
            return new DifferenceInfo(hasDifferences, info);
        }
    }
    /// <summary>
    /// Immutable pair returned by hasDifferentData: whether the tile needs a sync, and the status
    /// text to show on it.
    /// </summary>
    class DifferenceInfo
    {
        public bool HasDifferentData { get; }
        public string Info { get; }
        public DifferenceInfo(bool hasDifference, string info)
        {
            this.HasDifferentData = hasDifference;
            this.Info = info;
        }
    }
}
