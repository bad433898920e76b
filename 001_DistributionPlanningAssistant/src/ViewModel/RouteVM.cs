/*
 * Wraps one Route for the planning view. It exposes the route's stops, its build state, its cost
 * per tonne, a carrier (TSP) choice with prices and a global cross-dock record, and raises change
 * notifications when any of these changes. The constructor loads the price table and the
 * cross-dock list from the local database, prices each carrier for the route's last stop, and
 * hands the chosen carrier to the route. The Drop methods move or copy stops and customers between
 * this route and the other routes held by vmMain. The route's stop-change event and each dropped
 * customer's change event rebuild the Stops snapshot.
 */
using DistributionPlanningAssistant.DWH;
using DistributionPlanningAssistant.Model.Session;
using DistributionPlanningAssistant.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;

namespace DistributionPlanningAssistant.ViewModel
{
    public class RouteVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Owner view model. It supplies the other routes, the model for the plan date and session
        /// save, and route deletion.
        /// </summary>
        public VMMain vmMain { get; private set; }
        public Route Route { get; private set; }
        /// <summary>
        /// Insertion index for the next drop. A negative value means append at the end, and
        /// Drop(Customer) resets it to -1 after each drop.
        /// </summary>
        public int SelectedStop { get; set; }
        /// <summary>
        /// Snapshot of Route.Stops. It is replaced with a new collection, not edited, whenever the
        /// route or a dropped customer reports a change, and a Stops notification follows.
        /// </summary>
        public ObservableCollection<Stop> Stops { get; private set; }

        public bool IsWork { get => !Route.isBuildRoute; }
        public bool IsBuilt { get => Route.isBuildRoute; }

        public bool HasStops { get => Route.Stops.Count > 0; }

        private GeneralMD _SelectedXdockGlobal;
        /// <summary>
        /// Static, so every RouteVM shares it and each constructor reloads it from the database.
        /// </summary>
        public static List<GeneralMD> GlobalXdockGlobalList { get; private set; }
        public GeneralMD SelectedXdockGlobal
        {
            get
            {
                // With no explicit choice, the record is derived from the first stop's customer on
                // every read. The result is null when no record matches, and an unstored empty
                // record when there are no stops or the list is not loaded.
                if (_SelectedXdockGlobal == null)
                {
                    if (HasStops && GlobalXdockGlobalList != null)
                        return GlobalXdockGlobalList.Where(gx => gx.ShipToID == Stops.First().Customer.GlobalXDockID).SingleOrDefault();
                    else
                        return new GeneralMD();
                }
                else
                {
                    return _SelectedXdockGlobal;
                }
            }
            set
            {
                _SelectedXdockGlobal = value;
                // Pushes the choice onto each stop's customer and, for cross-dock stops, onto
                // every customer delivered through them.
                foreach (var stop in Stops)
                {
                    stop.Customer.GlobalXDockRecord = _SelectedXdockGlobal;
                    if (stop.isXdockStop)
                        foreach (var xdockStops in stop.XdocCustomers)
                        {
                            xdockStops.Customer.GlobalXDockRecord = _SelectedXdockGlobal;
                        }

                }
                NotifyPropertyChanged(nameof(SelectedXdockGlobal));
            }
        }

        public decimal CostPerTone
        {
            get
            {
                // Weight is divided by 1000 to get tonnes. For example, price 500 and weight 2000
                // give 500 / 2 = 250, and zero weight gives 0.
                if (Route.Weight != 0)
                {
                    return Route.RoutePrice / ((Route.Weight) / 1000);
                }
                return 0;
            }
        }

        /// <summary>
        /// Price table rows. The field is static, so the rows are read from the database once and
        /// shared by all routes.
        /// </summary>
        private static List<CennikKM> _CennikTbl;
        private List<TSP> _TSPs;
        /// <summary>
        /// Built once per instance and then kept, so the PriceValue written by CostTSPCalculator
        /// stays on the same objects the view shows.
        /// </summary>
        public List<TSP> TSPs
        {
            get
            {
                if (_TSPs == null)
                {
                    _TSPs = GetListOfTSP();
                }

                return _TSPs;
            }
        }

        private TSP _SelectedTSP;

        public TSP DefaultTSP
        {
            get
            {
                // When there are stops but no choice yet, the carrier is looked up by the last
                // stop's customer default carrier ID, and the result stays null when no carrier
                // matches. Without stops, a fresh empty TSP is returned and not stored.
                if (Route.Stops.Count > 0)
                {
                    if (_SelectedTSP == null)
                    {
                        long? defTsp = Route.Stops.Last().Customer.TSPIDdefault;
                        if (defTsp != null)
                        {
                            var tsp = TSPs.Where(t => t.TSPID == defTsp.Value).FirstOrDefault();
                            if ( tsp != null)
                            {
                                _SelectedTSP = tsp;
                            }
                        }
                    }
                    return _SelectedTSP;
                }

                return new TSP();
            }
            set
            {
                _SelectedTSP = value;
                NotifyPropertyChanged(nameof(DefaultTSP));
            }
        }

        public RouteVM(Route route, VMMain vmMain)
        {
            this.vmMain = vmMain;
            Route = route;
            Stops = new ObservableCollection<Stop>(Route.Stops);

            if (Route.SelectedTSP!=null)
            {
                // Matches the saved carrier by ID in this instance's list, so the chosen object is
                // the one whose price CostTSPCalculator updates.
                var TspToDefault = TSPs.Where(t => t.TSPID == Route.SelectedTSP.TSPID).FirstOrDefault();
                if (TspToDefault != null)
                {
                    DefaultTSP = TspToDefault;
                }
            }
            // trasa wczytana z zapisu: ceny TSP liczone przed ustawieniem TSP na trasie
            CostTSPCalculator();
            // DefaultTSP can be null here when no carrier matches the last stop's default.
            Route.SetTSP(DefaultTSP);

            using (var db = new LocalDB())
            {
                // Keeps only cross-dock records with either of the two listed ship-to IDs.
                var XDockGlobalGlobal = db.GeneralMDs.Where(g => g.IsXdock == true).Where(g => g.ShipToID == "CHILI0001" || g.ShipToID == "CHILI0006");
                GlobalXdockGlobalList = XDockGlobalGlobal.ToList();
            }
            // Subscribed after setup. From then on, every change to the route's stop list rebuilds
            // Stops and reprices the carriers.
            Route.StopsListHasChanged += Route_StopsListHasChanged;
        }

        public void DeleteRoute(RouteVM route)
        {
            vmMain.DeleteRoute(route);
        }

        private void Route_StopsListHasChanged(object sender, EventArgs e)
        {
            Stops = new ObservableCollection<Stop>(Route.Stops);
            // Reprices because the last stop, whose postal code drives the price lookup, may have
            // changed.
            CostTSPCalculator();
            NotifyPropertyChanged(nameof(Stops));
            NotifyPropertyChanged(nameof(CostPerTone));
            NotifyPropertyChanged(nameof(HasStops));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        internal bool HasCustomer(Customer customer)
        {
            // The out customer is discarded; only the yes/no result is used.
            return Route.HasCustomer(customer, out Customer c);
        }

        internal void RemoveStop(Customer customer)
        {
            this.Route.RemoveStop(customer);
        }

        public void Drop(Stop stop, bool toCopy, int PalToMove = 0)
        {
            if (stop != null)
            {
                // The current stop count is the position after the last stop, so a negative index
                // becomes an append.
                if (SelectedStop < 0)
                {
                    this.SelectedStop = Route.Stops.Count;
                }

                // Same route: the stop is only reordered, and its local cross-dock flag is
                // cleared.
                if (stop.Route == Route)
                {
                    if (stop.IsGoingThroughtXDockLocal)
                    {
                        stop.IsGoingThroughtXDockLocal = false;
                    }
                    Route.MoveStop(stop, SelectedStop, true); //Use MoveStop for drops from the same route
                }
                else
                {
                    Stop stopToAdd;

                    // The copy flag and pallet count are captured before the source stop is
                    // touched, so the move branch can restore the pallet count.
                    bool hasCopy = stop.Customer.HasCopy;
                    int stopPAL = stop.PAL;

                    // Copy: the source keeps its stop with PalToMove pallets taken off, and a new
                    // stop for the same customer is created here. For example, 10 pallets with
                    // PalToMove 4 leave 6 on the source.
                    if (toCopy)
                    {
                        stop.Customer.HasCopy = true;
                        stop.Customer.NumberOfCopies = stop.Customer.NumberOfCopies + 1;
                        stop.PAL = stop.PAL - PalToMove;
                        stopToAdd = new Stop(Route, stop.Customer);
                    }
                    else
                    {
                        // Move: the stop leaves its source route and is reused here. If the
                        // customer was already copied and this route does not yet hold it, the
                        // copy count is raised and the pallet count restored.
                        stop.Route.RemoveStop(stop.Customer);
                        stopToAdd = stop;
                        if (hasCopy)
                        {
                            if (stop.Customer.HasCopy || stopToAdd.Route.ID != this.Route.ID)
                            {
                                if (!this.HasCustomer(stopToAdd.Customer))
                                {
                                    stopToAdd.Customer.HasCopy = true;
                                    stopToAdd.Customer.NumberOfCopies = stopToAdd.Customer.NumberOfCopies + 1;
                                    stopToAdd.PAL = stopPAL;
                                }
                            }
                        }
                    }

                    stop.IsGoingThroughtXDockLocal = false;

                    Route.AddStop(stopToAdd, SelectedStop);

                    // When copying, or when the customer is flagged as copied, the added stop
                    // carries PalToMove pallets, so the earlier example puts 4 here.
                    if (toCopy || stop.Customer.HasCopy)
                    {
                        stopToAdd.PAL = PalToMove;
                    }
                }
                NotifyPropertyChanged(nameof(HasStops));
            }
        }

        public void Drop(Customer customer, bool toCopy)
        {
            if (customer != null)
            {
                Route originRoute = null;
                bool isMainXdockStop = false;

                // Every route is searched, and a later route holding the customer overwrites any
                // origin found earlier. Direct stops must match ID, delivery count and isTeldarel.
                // Otherwise, customers behind cross-dock stops are matched by ID and isTeldarel
                // alone, which marks the origin as a cross-dock stop.
                foreach (var route in vmMain.Routes)
                {
                    if (route.HasCustomer(customer))
                    {
                        originRoute = route.Stops.Where(s => s.Customer.ID == customer.ID && s.Customer.Deliveries.Count == customer.Deliveries.Count && s.Customer.isTeldarel == customer.isTeldarel).Select(s => s.Route).FirstOrDefault();

                        if (originRoute == null)
                            foreach (var xdockstop in route.Stops.Where(s => s.isXdockStop).ToList())
                            {
                                foreach (var stop in xdockstop.XdocCustomers)
                                {
                                    if (stop.Customer.ID == customer.ID && stop.Customer.isTeldarel == customer.isTeldarel)
                                    {
                                        originRoute = stop.Route;
                                        isMainXdockStop = true;
                                    }
                                }
                            }
                    }
                }

                // The customer is removed from the origin when it is another route or a cross-dock
                // stop. Copying to a different route instead raises the copy count and leaves the
                // origin intact.
                if (originRoute != null && (!(originRoute.Equals(Route)) || isMainXdockStop))
                {
                    if (toCopy && !(originRoute.Equals(Route)))
                    {
                        customer.HasCopy = true;
                        customer.NumberOfCopies = customer.NumberOfCopies + 1;
                    }
                    else
                    {
                        originRoute.RemoveStop(customer);
                    }
                }

                if (SelectedStop < 0)
                {
                    Route.AddStop(customer);
                }
                else
                {
                    Route.AddStop(customer, SelectedStop);
                }
                // Reset so the next drop appends unless a new position is chosen.
                SelectedStop = -1;
                // Removing before adding keeps a single subscription when the same customer is
                // dropped again.
                customer.CustomerChanged -= Customer_CustomerChanged;
                customer.CustomerChanged += Customer_CustomerChanged;
                NotifyPropertyChanged(nameof(HasStops));
            }
        }

        private void Customer_CustomerChanged(object sender, EventArgs e)
        {
            Stops = new ObservableCollection<Stop>(Route.Stops);
            NotifyPropertyChanged(nameof(Stops));
            NotifyPropertyChanged(nameof(HasStops));
            //klient zdjęty z trasy: trasa przestaje go obserwować
            if (!Route.HasCustomer((Customer)sender, out _))
                ((Customer)sender).CustomerChanged -= Customer_CustomerChanged;
        }

        public void BuildRoute()
        {
            // The session is saved before building, so the saved copy holds the route as it was
            // before BuildRoute.
            SaveManager.SaveSession(vmMain.GetModel());
            Route.BuildRoute();
            NotifyPropertyChanged(nameof(Route));
            NotifyPropertyChanged(nameof(IsBuilt));
            NotifyPropertyChanged(nameof(IsWork));
            NotifyPropertyChanged(nameof(HasStops));
        }
        public void ActivateRoute()
        {
            Route.ActivateRoute();
            NotifyPropertyChanged(nameof(Route));
            NotifyPropertyChanged(nameof(IsBuilt));
            NotifyPropertyChanged(nameof(IsWork));
            NotifyPropertyChanged(nameof(HasStops));
        }

        private List<TSP> GetListOfTSP()
        {
            if (_CennikTbl == null)
            {
                using (var db = new LocalDB())
                {
                    _CennikTbl = db.CennikKMs.ToList();
                }
            }


            // One TSP per price row, with price zero until CostTSPCalculator runs. Distinct relies
            // on TSP's own equality.
            var list = _CennikTbl.Select(r => new TSP
            {
                Name = r.TSPName,
                TSPID = r.TSPID.Value,
                Warehouse = r.StartSAP,
                PriceValue = 0

            }).Distinct().ToList();

            return list;
                
        }

        public void CostTSPCalculator()
        {
            if (Route.Stops.Count > 0)
            {
                // Prices are keyed on the last stop's postal code with a PL_ prefix and on the
                // model's planning day. With no stops, the previous prices are left unchanged.
                String lastStopZIP = "PL_" + Route.Stops.Last().Customer.PostalCode;
                DateTime PlanForDate = vmMain.GetModel().PlanForDay;

                // Reading TSPs first also loads _CennikTbl when it is still null, before the price
                // filter below uses it.
                foreach (var tsp in TSPs)
                {
                    var list = _CennikTbl.Where(c => c.PriceFinder(tsp, PlanForDate, lastStopZIP)).ToList();

                    if (list.Count == 0)
                    {
                        tsp.PriceValue = 0;
                    }
                    else
                    {
                        // A carrier takes the highest matching price, and gets 0 when no row
                        // matches.
                        tsp.PriceValue = list.Select(r => r.Value).Max(r => r.Value);
                    }
                }
            }
        }

        public void SetTspToRoute(TSP selectedTSP)
        {
            // Passes the carrier to the route without changing DefaultTSP.
            Route.SetTSP(selectedTSP);
        }
    }
}
