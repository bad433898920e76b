/*
 * Serializable master-data entity for a ship-to point. It holds the point's warehouse, region,
 * TSP, route, address and cross-dock links. It also holds a time window, per-weekday delivery
 * fields, average delivery sizes per weekday and an average pallet weight. It has no logic, and
 * LoadGeneralMD passes source rows to it without cleaning, so text fields keep the source's
 * format.
 */
namespace DistributionPlanningAssistant.DWH
{
    [System.Serializable]
    public partial class GeneralMD
    {
        public long ID { get; set; }
        public string WarehouseName { get; set; }
        public string WarehouseID { get; set; }
        public string Region { get; set; }
        public string TSPName { get; set; }
        public string StaticRoute { get; set; }
        public string ShipToID { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string Name { get; set; }
        public string Street { get; set; }
        public string LocalXdockName { get; set; }
        public string LocalXdockID { get; set; }
        public string GlobalXdock { get; set; }
        public string GlobalXdockID { get; set; }
        /// <summary>
        /// The time window bounds are strings, so any parsing or ordering is left to the code that
        /// reads them.
        /// </summary>
        public string TWFrom { get; set; }
        public string TWTo { get; set; }
        /// <summary>
        /// The weekday delivery fields and DelDays are plain strings, stored as loaded and not
        /// checked against each other.
        /// </summary>
        public string DelMonday { get; set; }
        public string DelTuesday { get; set; }
        public string DelWednesday { get; set; }
        public string DelThursday { get; set; }
        public string DelFriday { get; set; }
        public string DelSaturday { get; set; }
        public string DelSunday { get; set; }
        public long? AvgDelSizeMonday { get; set; }
        public long? AvgDelSizeTuesday { get; set; }
        public long? AvgDelSizeWednesday { get; set; }
        public long? AvgDelSizeThursday { get; set; }
        public long? AvgDelSizeFriday { get; set; }
        public long? AvgDelSizeSaturday { get; set; }
        public long? AvgDelSizeSunday { get; set; }
        public string DelDays { get; set; }
        public decimal? PalAvgWeight { get; set; }
        public System.DateTime? PSA_TIMESTAMP { get; set; }
        public long? TSPID { get; set; }
        public bool? IsXdock { get; set; }
    }
}
