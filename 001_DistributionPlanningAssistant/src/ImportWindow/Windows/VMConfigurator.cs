/*
 * Carries the collaborators the tile set needs; only ETLConfigName has a default, so the other
 * three must be set before a VM_UC_TileSet is built from it.
 */
using DistributionPlanningAssistant.DWH;

namespace ImportWindow
{
    public class VMConfigurator
    {
        public ILoadClass SwitchAndLoad { get; set; }

        public CreateTileInfo TileInfoCreator { get; set; }

        public GetContext Context { get; set; }

        public string ETLConfigName { get; set; }

        public VMConfigurator()
        {
            ETLConfigName = "ETLConfig.xml";
        }
    }
}
