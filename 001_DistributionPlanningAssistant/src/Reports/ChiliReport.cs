/*
 * Plain data holder for one report row with no behaviour of its own. It has no access modifier, so
 * it is internal to the assembly. Four members are DateTime and the rest are strings, so an unset
 * date reads as DateTime.MinValue while unset text stays null.
 */
using System;

namespace DistributionPlanningAssistant.Reports
{
    class ChiliReport
    {
        public string Dzien { get; set; }
        public string Auto { get; set; }
        public string Przeladunek { get; set; }
        public string NazwaChili { get; set; }
        public string OpisMagazynu { get; set; }
        /// <summary>
        /// This is the first of the four DateTime members; as a value type it can't be null.
        /// </summary>
        public DateTime Data { get; set; }
        public DateTime GodzZal { get; set; }
        public string KodShipTo { get; set; }
        public string TypTrasySzczegolowej { get; set; }
        public string AdresDostawyKlient { get; set; }
        public string AdresDostawyMiasto { get; set; }
        public string AdresDostawyUlica { get; set; }
        public DateTime DataRozladunku { get; set; }
        public DateTime Awizacja { get; set; }
        public string Komentarz { get; set; }              
        public string NrSAP { get; set; }
        public string Przewoznik { get; set; }
        public string Tractor { get; set; }
        public string Trailer { get; set; }
        public string Driver { get; set; }
        public string DriverPhone { get; set; }
        public string TruckCapacity { get; set; }
        public string NoDeliveryNotes { get; set; }
    }
}
