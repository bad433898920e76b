/*
 * Entity for an order row filled through LoadDaneHIP. That loader's cleaning step strips double
 * quotes from every cell, turns Preformatting into "true" or "false" text and replaces WarehouseID
 * text with a code before the data reaches these properties.
 */
namespace DistributionPlanningAssistant.DWH
{
    using System;
    
    public partial class DaneHIP
    {
        public long ID { get; set; }
        public Nullable<decimal> OrderID { get; set; }
        public string StaticRoute { get; set; }
        public Nullable<long> MergingID { get; set; }
        public Nullable<System.DateTime> RequestDelDate { get; set; }
        public string ShipToID { get; set; }
        public string Name { get; set; }
        public string City { get; set; }
        public string Address { get; set; }
        /// <summary>
        /// LoadDaneHIP writes only "true" or "false" text into this column before loading.
        /// </summary>
        public Nullable<bool> Preformatting { get; set; }
        public Nullable<long> PalMD { get; set; }
        public Nullable<long> Pal { get; set; }
        public Nullable<long> Weight { get; set; }
        public Nullable<long> Status { get; set; }
        public Nullable<long> Car { get; set; }
        public string CarLayout { get; set; }
        public string OrderType { get; set; }
        /// <summary>
        /// LoadDaneHIP overwrites this column in every row with "694" or "994".
        /// </summary>
        public string WarehouseID { get; set; }
        public Nullable<System.DateTime> OrderTime { get; set; }
        public string CustomerOrderID { get; set; }
        public Nullable<System.DateTime> OrderDate { get; set; }
        public Nullable<System.DateTime> PSA_TIMESTAMP { get; set; }
    }
}
