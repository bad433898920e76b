/*
 * Import window that fills MainPanel with a UC_TileSet configured for one of two databases. The
 * parameterless constructor pairs LocalDB with LocalSwitchAndLoad, the DPA tile creators and
 * ETLConfigLocal.xml. The bool constructor pairs MDdb with MDSwitchAndLoad, the default creators
 * and ETLConfigMD.xml. Either one shows a message label instead when the context's Exist check is
 * false.
 */
using System.Data.Entity.Core.EntityClient;
using System.Windows;
using System.Windows.Controls;
using DistributionPlanningAssistant.ImportWindows.Defaults;
using DistributionPlanningAssistant.Model.LoadInterface;
using DistributionPlanningAssistant.Utilities;
using DistributionPlanningAssistant.ViewModel;

namespace DistributionPlanningAssistant.ImportWindows.Windows
{
    /// <summary>
    /// Interaction logic for TileManager.xaml
    /// </summary>
    public partial class TileManager : Window
    {
        /// <summary>
        /// konstruktor podstawowy, generuje na dzień dzisiejszy ETL do pobrania
        /// </summary>
        public TileManager()
        {
            // The wait cursor covers the whole setup and is disposed when the using block ends,
            // even if construction throws.
            using (WaitCursor waitCursor = new WaitCursor())
            {
                InitializeComponent();
                DWH.GetContext context = new DWH.GetContext(typeof(DWH.LocalDB));
                ImportWindow.VMConfigurator vmc = new ImportWindow.VMConfigurator();
                vmc.SwitchAndLoad = new LocalSwitchAndLoad();
                vmc.TileInfoCreator = new CreateTileInfoDPA(context, new DPATileOperationCreator());
                vmc.Context = context;
                vmc.ETLConfigName = "ETLConfigLocal.xml";

                // Exist reflects the context's first GetDbContext call. If nothing has made that
                // call by this point, it reads false and the label is shown.
                if (context.Exist == true)
                {
                    MainPanel.Children.Clear();
                    ImportWindow.UC_TileSet uC_TileSet = new ImportWindow.UC_TileSet(vmc);
                    MainPanel.Children.Add(uC_TileSet);
                } else {
                    Label label = new Label();
                    label.Content = "Brak lokalnej bazy danych";
                    MainPanel.Children.Add(label);
                    
                }
                // Set after the panel is filled, so the window fits either the tile set or the
                // label.
                this.SizeToContent = SizeToContent.WidthAndHeight;
            }
        }

        /// <summary>
        /// konstruktor dla opcji generującej ETL dla bazy MD
        /// </summary>
        public TileManager(bool MDLoad)
        {
            using (WaitCursor waitCursor = new WaitCursor())
            {
                InitializeComponent();
                
                DWH.GetContext context = new DWH.GetContext(typeof(DWH.MDdb));
                ImportWindow.VMConfigurator vmc = new ImportWindow.VMConfigurator();
                vmc.SwitchAndLoad = new MDSwitchAndLoad();
                // Uses the stock CreateTileInfo and DefaultTileOperationCreator, unlike the local
                // window's DPA-specific creators.
                vmc.TileInfoCreator = new ImportWindow.CreateTileInfo(context, new DefaultTileOperationCreator());
                vmc.Context = context;
                vmc.ETLConfigName = "ETLConfigMD.xml";
                // Same check as in the local constructor; it depends on GetDbContext having
                // already run on this context.
                if (context.Exist == true)
                {
                    MainPanel.Children.Clear();
                    ImportWindow.UC_TileSet uC_TileSet = new ImportWindow.UC_TileSet(vmc);
                    MainPanel.Children.Add(uC_TileSet);
                } else
                {
                    Label label = new Label();
                    label.Content = "Brak połączenia z baza danych MD na dysku sieciowym";
                    MainPanel.Children.Add(label);
                    
                }
                this.SizeToContent = SizeToContent.WidthAndHeight;
            }
        }
    }
}
