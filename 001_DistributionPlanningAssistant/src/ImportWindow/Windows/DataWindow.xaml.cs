/*
 * Shows one table in a grid bound to the tile's DbSet.Local and edits it through the DbContext
 * shared by all tiles. A committed row edit marks its entity Modified or Added, judged by its row
 * index against localCount. Save and Delete write through SaveChanges and then re-count the table
 * with a fresh query. Because the context outlives the window, closing after edits either saves or
 * undoes the pending changes, so a later save elsewhere does not write them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Data.Entity;
using System.Windows.Controls;
using System.Windows.Data;
using System.Data;

namespace ImportWindow
{
    public partial class DataWindow : Window
    {
        DbContext db;
        TileInfo tile;
        VM_UC_TileSet _vm;
        /// <summary>
        /// Number of entities present when loaded or last saved; grid rows at or beyond this index
        /// are new.
        /// </summary>
        int localCount;
        /// <summary>
        /// Only ever set to true, so once an edit is committed, closing asks about saving even
        /// after a save.
        /// </summary>
        bool wasEdited;

        public DataWindow(TileInfo tile, VM_UC_TileSet set, DbContext db)
        {
            InitializeComponent();
            this.db = db;
            _vm = set;
            this.tile = tile;

            // Entities already loaded into this context by an earlier window are reused, and the
            // database is queried only when Local is empty; an empty table still gives 0.
            localCount = tile.TileDbSet.Local.Count;
            if (localCount == 0)
            {
                tile.TileDbSet.Load();
                localCount = tile.TileDbSet.Local.Count;
            }
            this.DataContext = tile;

            dgViewdata.ItemsSource = tile.TileDbSet.Local;

        }

        private void DataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            string Header = e.Column.Header.ToString();
            // A single underscore in a WPF header marks an access key and is hidden, so doubling
            // it shows the name as typed: PSA_TIMESTAMP becomes PSA__TIMESTAMP and displays as
            // PSA_TIMESTAMP.
            e.Column.Header = Header.Replace("_", "__");
        }

        private void btn_Save_Click(object sender, RoutedEventArgs e)
        {
            SaveChanges();
        }

        void SaveChanges()
        {
            try
            {
                db.SaveChanges();
                // Rows just saved now count as existing, so later edits to them mark Modified
                // rather than Added.
                localCount = tile.TileDbSet.Local.Count;
                tile.NoRecords = _vm.Config.TileInfoCreator.getNoRecords(tile.TableName);
            }
            catch (Exception ex)
            {
                // On failure the changes stay pending in the shared context.
                MessageBox.Show(ex.ToString());
            }
        }

        private void btn_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void dgViewdata_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            // anulowana edycja nic nie zmienia
            if (e.EditAction == DataGridEditAction.Cancel)
                return;
            wasEdited = true;
            // With localCount 5, rows 0 to 4 are stored entities and row 5, typed into the grid's
            // new-item line, is added.
            if (e.Row.GetIndex() < localCount)
            {
                // The PSA_TIMESTAMP stamp below is attempted on every edit; for tables without
                // that property the lookup throws and the error is ignored.
                db.Entry(e.Row.Item).State = EntityState.Modified;
                // Updates timestamp
                try { db.Entry(e.Row.Item).Property("PSA_TIMESTAMP").CurrentValue = DateTime.Now; }
                catch (Exception) { }
            }
            else
            {
                db.Entry(e.Row.Item).State = EntityState.Added;
                try { db.Entry(e.Row.Item).Property("PSA_TIMESTAMP").CurrentValue = DateTime.Now; }
                catch (Exception) { }
            }
        }
        private void btn_Delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The grid's blank new-item row is not an entity, so it is skipped.
                if (dgViewdata.SelectedItem != CollectionView.NewItemPlaceholder)
                {
                    var Results = MessageBox.Show("Are you sure you want to remove selected record from the database?", "Important Question", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                    switch (Results)
                    {
                        case MessageBoxResult.Yes:
                            break;
                        case MessageBoxResult.No:
                            return;
                    }

                    // The deletion is saved at once, and that save also writes any other pending
                    // edits in the shared context.
                    db.Entry(dgViewdata.SelectedItem).State = EntityState.Deleted;
                    tile.TileDbSet.Local.Remove(dgViewdata.SelectedItem);
                    db.SaveChanges();
                    localCount = tile.TileDbSet.Local.Count;
                    tile.NoRecords = _vm.Config.TileInfoCreator.getNoRecords(tile.TableName);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (wasEdited)
            {
                var Results = MessageBox.Show("Do you want to save changes?", "Important Question", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                switch (Results)
                {
                    case MessageBoxResult.Yes:
                        break;
                    case MessageBoxResult.No:
                        // odrzucenie zmian, aby nie zapisał ich później inny zapis wspólnego kontekstu
                        foreach (var entry in db.ChangeTracker.Entries().ToList())
                        {
                            // Added entries are detached and Modified ones are reloaded from the
                            // database, restoring stored values; other states are left as they
                            // are.
                            if (entry.State == EntityState.Added)
                                entry.State = EntityState.Detached;
                            else if (entry.State == EntityState.Modified)
                                entry.Reload();
                        }
                        // Returning without setting Cancel lets the window close unsaved.
                        return;
                }
                // A failed save shows its error but does not stop the window from closing.
                SaveChanges();
            }
        }


    }
}
