/*
 * Entity for delivery rows loaded through LoadDaneSAP, which trims every cell, rewrites
 * NetWeight's separators for the current culture and parses both date columns.
 */
namespace DistributionPlanningAssistant.DWH
{
    using System;
    
    public partial class DaneSAP
    {
        public long ID { get; set; }
        public Nullable<decimal> Delivery { get; set; }
        public string Route { get; set; }
        public string ShipTo { get; set; }
        public string Name { get; set; }
        public string City { get; set; }
        public string ShippingPoint { get; set; }
        public Nullable<decimal> NetWeight { get; set; }
        public Nullable<System.DateTime> DeliveryDate { get; set; }
        public Nullable<System.DateTime> AcGIDate { get; set; }
        public Nullable<System.DateTime> PSA_TIMESTAMP { get; set; }
    }
}
