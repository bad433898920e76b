/*
 * Holds one planning day's deliveries, routes and customers, and merges fresh data from the local
 * database into them. The constructor empties the DaneSAP and DaneHIP staging tables. Each
 * LoadDeliveries call then reads whatever rows were staged since, builds new Customer and Delivery
 * objects from them, and deletes the rows it has read. It also records errors for customers
 * missing from GeneralMD. The new deliveries are merged into the held lists: a matching delivery
 * is updated, otherwise it is attached to a matching customer or added along with its own
 * customer. Any held delivery absent from the new batch is cancelled. DeleteRoute returns a
 * route's customers through a callback and drops the route.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DistributionPlanningAssistant.DWH;
using DistributionPlanningAssistant.Model.Session;

namespace DistributionPlanningAssistant.Model.Model
{
    [Serializable]
    public class DataModel
    {
        /// <summary>
        /// The day used for every new Customer and Delivery and for the Errors lookup by
        /// SessionDate.
        /// </summary>
        public DateTime PlanForDay;
        public string Version { get;} = "1.1.5";
        private List<Delivery> _Deliveries;
        private List<Route> _Routes;
        private List<Customer>_Customers;

        public List<Delivery> Deliveries { get => _Deliveries; }
        public List<Route> Routes { get => _Routes; private set { } }
        public List<Customer> Customers { get => _Customers; }

        public DataModel(DateTime PlanNaDzien)
        {
            _Deliveries = new List<Delivery>();
            _Routes = new List<Route>();
            _Customers = new List<Customer>();
            PlanForDay = PlanNaDzien;
            // Runs immediately, so constructing a model discards anything staged before it.
            using (var db = new LocalDB())
            {
                db.Database.ExecuteSqlCommand("Delete from DaneSAP");
                db.Database.ExecuteSqlCommand("Delete from DaneHIP");
                db.SaveChanges();
            }
        }

        public List<Customer> LoadDeliveries()
        {
            List<Customer> CustomersNewWave = new List<Customer>();
            List<Delivery> NewDeliveryCollection = new List<Delivery>();
            GetNewCustomersAndDeliveriesFromDatabase(CustomersNewWave, NewDeliveryCollection);
            // Because && binds tighter than ||, this keeps every delivery without HIP and drops
            // those with HIP whose ID text starts with "3"; for example, ID 3001 with HIP is
            // dropped and ID 3001 without HIP is kept.
            NewDeliveryCollection = NewDeliveryCollection.Where(d => d.HasHIP && !d.DeliveryID.ToString().StartsWith("3") || !d.HasHIP).ToList();

            // Deliveries match on DeliveryID when both IDs are non-zero, otherwise on customer ID,
            // and in both cases isTeldarel must agree.
            var comparer = new DeliveryEqualityComparer();

            foreach (var newDel in NewDeliveryCollection)
            {

                // A match updates the held delivery in place, so its existing customer and route
                // links stay as they are.
                List<Delivery> existingDelivery = _Deliveries.Where(d=>comparer.Equals(d, newDel)).ToList();
                if (existingDelivery.Count == 1)
                {
                    existingDelivery.First().UpdateDelivery(newDel);

                }
                else if (existingDelivery.Count > 1)
                {
                    throw new Exception("Znaleziono wiecej niz 1 deliverke w modelu!!!");
                }
                else
                {
                    // With no held delivery, an existing customer is looked for by both ID and
                    // PL0D.
                    List<Customer> customers = Customers.Where(c => c.ID == newDel.Customer.ID && c.PL0D == newDel.Customer.PL0D).ToList();
                    if (customers.Count == 1)
                    {
                        Customer customer = customers.First();
                        // A built customer is left untouched, and the new delivery keeps its own
                        // new Customer, which becomes a separate entry in the list.
                        if (customer.IsBuilt == false)
                        {
                            customer.AddDelivery(newDel);
                            _Deliveries.Add(newDel);
                        }
                        else
                        {
                            _Deliveries.Add(newDel);
                            Customers.Add(newDel.Customer);
                        }

                    }
                    else if (customers.Count > 1)
                    {

                        // With several matches, the order of preference is a customer not on a
                        // route, then one on a route but not built, and otherwise a new customer
                        // entry.
                        List<Customer> customersOnSaturdayRoute = customers.Where(c => c.IsOnRoute == false).ToList();
                        List<Customer> customersOnOtherRoutesTELDAREL = customers.Where(c => c.IsOnRoute == true && c.IsBuilt == false).ToList();
                        if (customersOnSaturdayRoute.Count > 0)
                        {
                            customersOnSaturdayRoute.First().AddDelivery(newDel);
                            _Deliveries.Add(newDel);
                        }
                        else if (customersOnOtherRoutesTELDAREL.Count > 0)
                        {
                            customersOnOtherRoutesTELDAREL.First().AddDelivery(newDel);
                            _Deliveries.Add(newDel);
                        }
                        else
                        {
                            _Deliveries.Add(newDel);
                            Customers.Add(newDel.Customer);
                        }
                    }
                    else
                    {
                        _Deliveries.Add(newDel);
                        Customers.Add(newDel.Customer);
                    }
                }

            }
            // Skipped on an empty batch, so a load that finds no rows cancels nothing; otherwise
            // every held delivery without an equal in the batch is cancelled, which never includes
            // deliveries just added from the batch.
            if (NewDeliveryCollection.Count !=0 )
            {
                IEnumerable < Delivery > test = _Deliveries.Except(NewDeliveryCollection, comparer);
                test.ToList().ForEach(d => d.CancelDelivery());
            }
            return _Customers;
        }

        /// <summary>
        /// Fills both lists passed in and consumes the staged rows: SAP and HIP rows are removed
        /// and saved together. It also appends errors for customers unknown to GeneralMD.
        /// </summary>
        private void GetNewCustomersAndDeliveriesFromDatabase(List<Customer> CustomersNewWave, List<Delivery> NewDeliveryCollection)
        {
            using (var db = new LocalDB())
            {
                List<DaneSAP> sapRecords = db.DaneSAPs.ToList();
                // One customer is created per SAP row, even when rows share a ShipTo.
                foreach (var sapRecord in sapRecords)
                {
                    string sapRoute = sapRecord.Route.Trim();
                    
                    // The second argument is true only when the trimmed route equals one of the
                    // two codes, ignoring case.
                    CustomersNewWave.Add(new Customer(sapRecord.ShipTo, (string.Compare(sapRoute, "PL0A00", true) == 0 || string.Compare(sapRoute, "PL0A01", true) == 0) ? true : false, PlanForDay, sapRoute));
                }

                foreach (var sapRecord in sapRecords)
                {
                    // Takes the first customer whose TechID equals the row's ShipTo, so rows
                    // sharing a ShipTo hang their deliveries on that one customer.
                    Customer _customerInCollection = CustomersNewWave.Where(c => c.TechID == sapRecord.ShipTo).FirstOrDefault();
                    var temp = new Delivery(_customerInCollection, sapRecord, this.PlanForDay);
                    _customerInCollection.AddDelivery(temp);
                    NewDeliveryCollection.Add(temp);
                    db.DaneSAPs.Remove(sapRecord);
                }

                foreach (var hipRecord in db.DaneHIPs.AsEnumerable())
                {
                    // The search includes deliveries created from earlier HIP rows in this loop,
                    // so a later HIP row with the same order number is merged into them.
                    Delivery existingHipDelivery = ReturnExistingDelivery(NewDeliveryCollection.AsQueryable(), hipRecord);
                    if (existingHipDelivery != null)
                    {
                        existingHipDelivery.AddHip(hipRecord);
                    }
                    else
                    {
                        string hipRoute = hipRecord.StaticRoute.Trim();
                        Customer newHipCustomer = new Customer(hipRecord.ShipToID, (string.Compare(hipRoute, "PL0A00", true) == 0 || string.Compare(hipRoute, "PL0A01", true) == 0) ? true : false, PlanForDay, hipRoute);
                        Delivery newHipDelivery = new Delivery(newHipCustomer, hipRecord, this.PlanForDay);
                        newHipCustomer.AddDelivery(newHipDelivery);
                        NewDeliveryCollection.Add(newHipDelivery);
                        CustomersNewWave.Add(newHipCustomer);
                    }
                    db.DaneHIPs.Remove(hipRecord);
                }
                db.SaveChanges();

                // Destinations are compared as concatenated strings, ship-to ID plus route, for
                // non-cross-dock master data only.
                List<string> hipDestinations = db.GeneralMDs.Where(c => c.IsXdock == false).Select(c => c.ShipToID + c.StaticRoute).ToList();
                List<string> newCustomersSaphipDestinations = CustomersNewWave.Select(c=>c.ID+c.PL0D).ToList();
                List<string> existingCustomerSaphipDestinations = _Customers.Select(c => c.ID + c.PL0D).ToList();
                

                // What remains are master-data destinations with neither a new nor an existing
                // customer.
                List<string> customersMissingInGeneralMD = hipDestinations.Except(newCustomersSaphipDestinations).Except(existingCustomerSaphipDestinations).ToList();
                int tt = 0;
                foreach (string customerMissing in customersMissingInGeneralMD)
                {
                    // Assumes the first nine characters of the key are the customer ID; a key
                    // shorter than nine characters throws here.
                    Customer newCustomer = new Customer(customerMissing.Substring(0,9), false, PlanForDay, "");
                    // A delivery built only from the customer and day is created only if the
                    // customer has an order scheduled on that weekday.
                    if (newCustomer.IsOrderScheduled(PlanForDay.DayOfWeek))
                    {
                        tt++;
                        Delivery newDel = new Delivery(newCustomer, PlanForDay);
                        newCustomer.AddDelivery(newDel);
                        NewDeliveryCollection.Add(newDel);
                        CustomersNewWave.Add(newCustomer);
                    }
                }

                
                List<Customer> hipCustomers = new List<Customer>();
                foreach(var hipCustomer in db.GeneralMDs.Where(c => c.IsXdock == false))
                {
                    hipCustomers.Add(new Customer(hipCustomer.ShipToID, false, PlanForDay, ""));
                }
                // New customers whose ID does not appear as a non-cross-dock ShipToID in
                // GeneralMD.
                List<Customer> newCustomersHIP = CustomersNewWave.Where(c => !hipCustomers.Any(h => h.ID == c.ID)).ToList();

                if (newCustomersHIP.Count > 0)
                {
                    // IDs already logged for this day are excluded, and Except also removes
                    // duplicates, so repeated loads on one day add at most one error per ID.
                    List<string> allCustomerIDs = db.Errors.Where(e => e.SessionDate == this.PlanForDay.Date).Select(e => e.Customer).ToList();
                    List<string> shipTosWithoutError = newCustomersHIP.Select(c => c.ID).Except(allCustomerIDs).ToList();

                    List<Errors> newErrors = new List<Errors>();
                    foreach (string shipToId in shipTosWithoutError)
                    {
                        // The customer for the error is taken from the first delivery in the batch
                        // with that ID.
                        Delivery shipToDelivery = NewDeliveryCollection.Where(d=>d.Customer.ID == shipToId).FirstOrDefault();
                        newErrors.Add(new Errors(shipToDelivery.Customer, "W tabeli GeneralMd brakuje tego klienta"));
                    }
                    db.Errors.AddRange(newErrors);
                    db.SaveChanges();
                }
            }
        }

        private Delivery ReturnExistingDelivery(IQueryable<Delivery> Collection, DaneHIP hipRecord)
        {
            // A HIP row matches a delivery when its OrderID, cast to long, equals the DeliveryID;
            // the first match is returned, or null if there is none.
            long DeliveryNumber = (long)hipRecord.OrderID;
            var existingDelivery = Collection.Where(d => d.DeliveryID == DeliveryNumber);
            if (existingDelivery.Count() > 0)
            {
                return existingDelivery.First();
            }
            else
            {
                return null;
            }
        }

        public void DeleteRoute(Route route, Action<Customer> AddOrMergeCustomers)
        {
            // Cross-dock stops are expanded to the customers they carry, so each customer on the
            // route is handled separately.
            List<Customer> customers = new List<Customer>();
            foreach (var rstop in route.Stops)
            {
                if (rstop.isXdockStop)
                {
                    foreach (Stop xstop in rstop.XdocCustomers)
                    {
                        customers.Add(xstop.Customer);
                    }
                }
                else
                {
                    customers.Add(rstop.Customer);
                }
            }
            // The customers are gathered into a separate list first, so RemoveStop runs outside
            // the loop over route.Stops.
            foreach (Customer c in customers)
            {
                // HasCopy is read before RemoveStop runs, so the choice uses the value the
                // customer had while still on the route; customers with a copy are not passed to
                // the callback.
                bool hasCopy = c.HasCopy;
                route.RemoveStop(c, false);
                if (!hasCopy) { AddOrMergeCustomers(c); }
                
            }
            Routes.Remove(route);
        }
    }
}
