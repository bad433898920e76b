/*
 * Plain entity holding nullable lower and upper bounds for pallets and distance, a nullable price
 * and a load timestamp; it has no logic.
 */
namespace DistributionPlanningAssistant.DWH
{
    using System;
    
    public partial class CennikFresh
    {
        public long ID { get; set; }
        public Nullable<long> PalFrom { get; set; }
        public Nullable<long> PalTo { get; set; }
        public Nullable<long> DistFrom { get; set; }
        public Nullable<long> DistTo { get; set; }
        public Nullable<decimal> Price { get; set; }
        public Nullable<System.DateTime> PSA_TIMESTAMP { get; set; }
    }
}
