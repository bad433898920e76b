/*
 * View model of the tile set. The constructor gets a context, reads the displayable sources from
 * the ETL config and has TileInfoCreator build the tiles. It passes itself along, so each tile's
 * operations can call switchingConfigs after a load. That method reloads one table and re-reads
 * its row count and load date, and their setters notify the bound tile.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Data.Entity;


namespace ImportWindow
{
    public class VM_UC_TileSet : INotifyPropertyChanged
    {
        DbContext db;
        ETL.ImportData importData;
        List<ETL.SourceInfo> configList;
        public List<UC_ImportTile> UCImportTiles;
        
        internal VMConfigurator Config;

        public event PropertyChangedEventHandler PropertyChanged;

        public VM_UC_TileSet(VMConfigurator config)
        {
            Config = config;
            db = Config.Context.GetDbContext();
            importData = new ETL.ImportData(Config.ETLConfigName);
            configList = importData.GetImportSourceListToDisplay();
            // Config is assigned before this call because the tiles built here keep a reference to
            // this object and read its Config.
            UCImportTiles = Config.TileInfoCreator.GetTileInfo(configList, this);
        }

        void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void switchingConfigs(TileInfo ti)
        {
            Config.SwitchAndLoad.SwitchAndLoad(ti.TableName, db, importData);
            ti.NoRecords = Config.TileInfoCreator.getNoRecords(ti.TableName);
            ti.LoadDate = Config.TileInfoCreator.getLoadDate(ti.TableName);
        }
    }
}
