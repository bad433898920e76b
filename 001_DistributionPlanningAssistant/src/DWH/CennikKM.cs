/*
 * Entity for a rate row tied to a TSP, a start location, a destination zip and a validity window.
 * PriceFinder lets callers test a row against a plan's TSP, warehouse, end zip and date.
 */
namespace DistributionPlanningAssistant.DWH
{
    using System;
    using DistributionPlanningAssistant.Model.Session;

    public partial class CennikKM
    {
        public long ID { get; set; }
        public Nullable<long> TSPID { get; set; }
        public string TSPName { get; set; }
        public string Channel { get; set; }
        public string VehicleSize { get; set; }
        public string StartSAP { get; set; }
        public string StartZip { get; set; }
        public string EndZip { get; set; }
        public string End { get; set; }
        public Nullable<System.DateTime> LastEditDate { get; set; }
        public Nullable<System.DateTime> LastValidFrom { get; set; }
        public Nullable<System.DateTime> LastValidTo { get; set; }
        public Nullable<decimal> LastValue { get; set; }
        public Nullable<System.DateTime> ValidFrom { get; set; }
        public Nullable<System.DateTime> ValidTo { get; set; }
        public Nullable<decimal> Value { get; set; }
        public string ChangedBy { get; set; }
        public Nullable<System.DateTime> PSA_TIMESTAMP { get; set; }

        /// <summary>
        /// Matches when TSPID equals tsp.TSPID, StartSAP equals tsp.Warehouse, EndZip equals endZip
        /// and planForDate lies inclusively between ValidFrom and ValidTo. A null ValidTo counts as
        /// DateTime.MaxValue, so such rows match any later date. A null ValidFrom makes the lifted
        /// &gt;= comparison false, so those rows never match.
        /// </summary>
        public bool PriceFinder (TSP tsp, DateTime planForDate, string endZip)
        {
            return 
                (this.TSPID == tsp.TSPID && 
                this.StartSAP == tsp.Warehouse && 
                EndZip == endZip &&
                (planForDate >= this.ValidFrom && planForDate <= (DateTime)(this.ValidTo == null? DateTime.MaxValue: this.ValidTo)));
        }
    }
}
