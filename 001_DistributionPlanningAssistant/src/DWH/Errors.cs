/*
 * Entity for a logged error tied to a customer and a session date. The second constructor fills it
 * from a Customer, and SaveRecord hands the record to the VmErrors singleton for storage.
 */
namespace DistributionPlanningAssistant.DWH
{
    using System;
    using DistributionPlanningAssistant.Model.Session;
    using DistributionPlanningAssistant.ViewModel;

    public partial class Errors
    {
        private VmErrors VmErrors;

        public long ID { get; set; }
        public Nullable<long> Delivery { get; set; }
        public string Customer { get; set; }
        public string Description { get; set; }
        public Nullable<System.DateTime> SessionDate { get; set; }

        public Errors() { }
        /// <summary>
        /// VmErrors is fetched before the null check, and a null customer then raises
        /// ArgumentNullException.
        /// </summary>
        public Errors(Customer customer, string description)
        {
            if (this.VmErrors == null)
                this.VmErrors = VmErrors.GetInstance();
            if (customer != null)
            {
                this.Customer = customer.ID;
                this.SessionDate = customer.PlanForDate;
                this.Description = description;
            }
            else
                throw new ArgumentNullException();
        }

        public void SaveRecord()
        {
            this.VmErrors.SaveError(this);
        }

        /// <summary>
        /// Hashes the concatenated text, so records with equal values hash alike. For example,
        /// Customer "A", Description "x" and a null SessionDate hash "Ax", because a null Nullable
        /// prints as empty.
        /// </summary>
        public override int GetHashCode()
            => (this.Customer + this.Description + this.SessionDate.ToString()).GetHashCode();
    }
}
