/*
 * Appends readable notes about a customer's deliveries to the end of a route's annotation text.
 */
using DistributionPlanningAssistant.Model.Session;

namespace DistributionPlanningAssistant.Utilities
{
    internal static class RouteAdnotation
    {
        /// <summary>
        /// Used after a customer copy: the base customer's deliveries are noted on the base route,
        /// then the new customer's deliveries on the new route.
        /// </summary>
        public static void PrintAdnotations(Customer baseCustomer, Model.Session.Route baseRoute, Customer newCustomer, Model.Session.Route newRoute)
        {
            PrintAdnotationToRoute(baseCustomer, baseRoute);
            PrintAdnotationToRoute(newCustomer, newRoute);
        }

        private static void PrintAdnotationToRoute(Customer customer, Model.Session.Route route)
        {

            foreach (var d in customer.Deliveries)
            {

                // A null annotation makes the comparison false, so the first note gets no leading
                // separator.
                if (route.Annotation?.Length > 0)
                {
                    route.Annotation += "; ";
                }
                // Each delivery adds "name city id PAL: n", for example delivery 12 with 3 pallets
                // ends in "12 PAL: 3".
                route.Annotation = route.Annotation + customer.Name + " " + customer.City + " " + d.DeliveryID.ToString() + " PAL: " + d.PAL.ToString();
            }
        }

    }
}
