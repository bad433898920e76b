/*
 * Two customers count as equal when they are the same reference, or when they share ID and
 * isTeldarel and hold matching deliveries under DeliveryEqualityComparer.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using DistributionPlanningAssistant.DWH;
using DistributionPlanningAssistant.Model.Session;
namespace DistributionPlanningAssistant.Model.Model
{
    public class CustomerEqualityComparer : IEqualityComparer<Customer>
    {
        public bool Equals(Customer x, Customer y)
        {
            if (Object.ReferenceEquals(x, y))
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }

            if (x.ID == y.ID && x.isTeldarel == y.isTeldarel && x.Deliveries.Count == y.Deliveries.Count)
            {
                var comparer = new DeliveryEqualityComparer();
                // With equal counts, a match means no delivery of x is missing from y. Except
                // yields distinct items, so a delivery repeated in x is checked only once.
                if (x.Deliveries.Except(y.Deliveries, comparer).ToList().Count() == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public int GetHashCode(Customer obj)
        {
            return obj.GetHashCode();
        }
    }
}
