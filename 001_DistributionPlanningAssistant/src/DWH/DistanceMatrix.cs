/*
 * Entity for the distance between a departure and a destination point, each given by ids, address,
 * zip and city. LoadDistanceMatrix fills it after dropping one leading zero from long
 * DepartureSapID values and fixing Distance's decimal separator.
 */
namespace DistributionPlanningAssistant.DWH
{
    using System;
    
    public partial class DistanceMatrix
    {
        public long ID { get; set; }
        public string DepartureSapID { get; set; }
        public string DepartureID { get; set; }
        public string DepartureAddress { get; set; }
        public string DepartureZipCode { get; set; }
        public string DepartureCity { get; set; }
        public string DestinationSapID { get; set; }
        public string DestinationID { get; set; }
        public string DestinationAddress { get; set; }
        public string DestinationZipCode { get; set; }
        public string DestinationCity { get; set; }
        public Nullable<decimal> Distance { get; set; }
        public string ChangedBy { get; set; }
        public Nullable<System.DateTime> LastChangeDate { get; set; }
        public Nullable<System.DateTime> PSA_TIMESTAMP { get; set; }
    }
}
