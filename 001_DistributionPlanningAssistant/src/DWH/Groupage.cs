/*
 * Plain entity linking a ship-to id and a technical ship-to id to a groupage id. LoadGroupage
 * loads it with no cleaning step.
 */
namespace DistributionPlanningAssistant.DWH
{
    public partial class Groupage
    {
        public long ID { get; set; }
        public string PL0DID { get; set; }
        public string GroupageID { get; set; }
        public string ShipToID { get; set; }
        public string TechShipToID { get; set; }
        public string ShipToName { get; set; }
        public string ShipToAddress { get; set; }
        public System.DateTime? PSA_TIMESTAMP { get; set; }
    }
}
