/*
 * Plain entity with four text fields, a load timestamp and an ID, loaded by LoadMD_PLOD without
 * cleaning.
 */
namespace DistributionPlanningAssistant.DWH
{
    using System;
    
    
    
    public partial class MD_PLOD
    {

        public string PLOD { get; set; }
        public string Paczka { get; set; }
        public string Region { get; set; }
        public string DC { get; set; }
        public Nullable<System.DateTime> PSA_TIMESTAMP { get; set; }
        public  long ID { get; set; }
    }
}
