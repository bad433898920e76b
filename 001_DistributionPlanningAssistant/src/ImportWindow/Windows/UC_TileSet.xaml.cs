/*
 * Lays out the import tiles in a grid. The constructor builds the VM_UC_TileSet, which creates the
 * tiles, then createGrid sizes the grid from the tile count. The tiles are placed column by
 * column, each column filled top to bottom before moving right. There are 2 columns for fewer than
 * 9 tiles, 3 for 9 to 15, and 4 for 16 or more; the row count is the tile count divided by the
 * columns, rounded up.
 */
using System.Windows;
using System.Windows.Controls;

namespace ImportWindow
{
    /// <summary>
    /// Interaction logic for UC_TileSet.xaml
    /// </summary>
    public partial class UC_TileSet : UserControl
    {
        VM_UC_TileSet data;

        int NoColumns;
        int NoRows;
        /// <summary>
        /// Column and row cursor for placing tiles, both starting at zero.
        /// </summary>
        int i, j;
        ETL.ImportData importData;
        Grid Tiles;
        VMConfigurator _Config;

        public UC_TileSet(VMConfigurator config)
        {
            InitializeComponent();

            _Config = config;
            // Must come before createGrid, which reads the tile list from this view model.
            data = new VM_UC_TileSet(_Config);
            this.DataContext = data;
            
            // Falls back to ETLConfig.xml when no file name is set.
            if (config.ETLConfigName != null)
            {
                importData = new ETL.ImportData(config.ETLConfigName);
            }
            else 
            {
                importData = new ETL.ImportData("ETLConfig.xml");
            }

            data = (VM_UC_TileSet)this.DataContext;

            Tiles = createGrid();
            dpTiles.Children.Add(Tiles);

            NoColumns = Tiles.ColumnDefinitions.Count;
            NoRows = Tiles.RowDefinitions.Count;

            foreach (UC_ImportTile item in data.UCImportTiles)
            {
                Tiles.Children.Add(item);
                Grid.SetColumn(item, i);
                Grid.SetRow(item, j);
                // Five tiles in 2 columns by 3 rows land at (column, row) (0,0), (0,1), (0,2),
                // (1,0), (1,1).
                if (i < NoColumns)
                {
                    j++;
                    if (j >= NoRows) { i++; j = 0; }
                }
            }
        }

        Grid createGrid()
        {
            Grid Tiles = new Grid();
            
            int noTiles = data.UCImportTiles.Count;
            int noTilesOptimalHorizontal = 4;
            int noTilesOptimalVertical = 3;
            int noTilesOptimalVerticalLittle = 2;
            int noTilesOptimalHorizontalLittle = 2;

            // Each remainder decides whether a partly filled last row is needed, and each is used
            // only in the branch with the matching column count.
            int noTilesOverflow = noTiles % noTilesOptimalHorizontal;
            int noTilesOverflowLittleHorizontal = noTiles % noTilesOptimalVertical;
            int noTilesOverflowLittleVertical = noTiles % noTilesOptimalVerticalLittle;

            int noRows;

            // Five tiles give 2 columns and 5 / 2 = 2 remainder 1, so 3 rows; zero tiles give 2
            // columns and no rows.
            if (noTiles < 9)
            {
                for (int i = 0; i < noTilesOptimalHorizontalLittle; i++)
                {
                    var cd = new ColumnDefinition();
                    Tiles.ColumnDefinitions.Add(cd);
                }
                if (noTilesOverflowLittleVertical > 0)
                {
                    noRows = noTiles / noTilesOptimalHorizontalLittle + 1;
                }
                else
                {
                    noRows = noTiles / noTilesOptimalHorizontalLittle;
                }
                for (int i = 0; i < noRows; i++)
                {
                    var rd = new RowDefinition();
                    Tiles.RowDefinitions.Add(rd);
                }
            }
            else if (noTiles >= 9 && noTiles < 16)
            {
                // Ten tiles give 3 columns and 10 / 3 = 3 remainder 1, so 4 rows.
                for (int i = 0; i < noTilesOptimalVertical; i++)
                {
                    var cd = new ColumnDefinition();
                    Tiles.ColumnDefinitions.Add(cd);
                }
                if (noTilesOverflowLittleHorizontal > 0)
                {
                    noRows = noTiles / noTilesOptimalVertical + 1;
                }
                else
                {
                    noRows = noTiles / noTilesOptimalVertical;
                }
                for (int i = 0; i < noRows; i++)
                {
                    var rd = new RowDefinition();
                    Tiles.RowDefinitions.Add(rd);
                }
            }
            else
            {
                // Sixteen tiles give 4 columns and exactly 4 rows, while seventeen need 5.
                for (int i = 0; i < noTilesOptimalHorizontal; i++)
                {
                    var cd = new ColumnDefinition();
                    Tiles.ColumnDefinitions.Add(cd);
                }
                if (noTilesOverflow > 0)
                {
                    noRows = noTiles / noTilesOptimalHorizontal + 1;
                }
                else
                {
                    noRows = noTiles / noTilesOptimalHorizontal;
                }
                for (int i = 0; i < noRows; i++)
                {
                    var rd = new RowDefinition();
                    Tiles.RowDefinitions.Add(rd);
                }
            }

            return Tiles;
        }

    }
}
