using System;
using System.Collections.Generic;
using DistributionPlanningAssistant.Model.Session;

namespace DistributionPlanningAssistant.Model.Model
{
    /// <summary>
    /// Two deliveries are equal when isTeldarel matches and either both have the same non-zero
    /// DeliveryID or, if either ID is 0, both have the same customer ID. Example: 0 and 5001 for
    /// the same customer are equal.
    /// </summary>
    public class DeliveryEqualityComparer : IEqualityComparer<Delivery>
    {
        public bool Equals(Delivery x, Delivery y)
        {
            //Check whether the compared objects reference the same data.
            if (Object.ReferenceEquals(x, y)) return true;

            //Check whether any of the compared objects is null.
            if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
                return false;

            if (x.DeliveryID != 0 && y.DeliveryID != 0)
            {
                if (x.DeliveryID == y.DeliveryID && x.Customer.isTeldarel == y.Customer.isTeldarel)
                    return true;
            }
            else
            {
                if (x.Customer.ID == y.Customer.ID && x.Customer.isTeldarel == y.Customer.isTeldarel)
                    return true;
            }
            return false;
        }

        public int GetHashCode(Delivery obj)
        {
            //dostawa bez numeru (0) jest równa każdej dostawie klienta, więc hash tylko z tego, co mają wszystkie równe dostawy
            return obj.Customer.isTeldarel.GetHashCode();
        }
    }
}
