/*
 * Builds a planning customer from local master data and tracks its deliveries, its placement on
 * routes and its per-route pallet split. The constructor resolves the ID through the Groupage
 * table and reads the GeneralMD record. It then derives the static route, warehouse, default TSP,
 * time window and cross-dock records, with special handling for Teldarel customers, and logs an
 * Errors record when data is missing. Deliveries are added or merged in, and each delivery change
 * is relayed by re-raising PropertyChanged for every derived property and then CustomerChanged.
 * CustomerOrderSchedule reads per-weekday averages from the same record by reflection, and
 * DeliveryStatuses supplies the ranked statuses that Customer.Status picks from.
 */
using DistributionPlanningAssistant.DWH;
using DistributionPlanningAssistant.Model.Model;
using DistributionPlanningAssistant.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace DistributionPlanningAssistant.Model.Session
{
    /// <summary>
    /// Serializable, but both events and the cached PLOD record are marked non-serialized, so
    /// handlers must be re-attached and PlodInfo falls back to a database lookup after
    /// deserialization.
    /// </summary>
    [Serializable]
    public class Customer : INotifyPropertyChanged
    {
        /// <summary>
        /// Owned list of deliveries. AddDelivery, RemoveDelivery and MergeCustomers change it and
        /// keep its DeliveryChanged subscriptions matched, so add or remove deliveries through
        /// those methods rather than through the exposed list.
        /// </summary>
        private List<Delivery> _Deliveries;
        public List<Delivery> Deliveries
        {
            get
            {
                return _Deliveries;
            }
        }

        #region Copies and similar
        /// <summary>
        /// This customer has been copied (when dragged from one route to another
        /// </summary>
        public bool HasCopy { get; set; }

        /// <summary>
        /// How many copies of this customer exist
        /// </summary>
        public int NumberOfCopies { get; set; }

        /// <summary>
        /// Maps a route ID to the pallets this customer puts on that route. RouteMovement adds an
        /// entry seeded with the current PAL and removes it, and EditPALWhenCopy overwrites it.
        /// </summary>
        private Dictionary<int, int> CustomersRoutesPalletDistribiution;

        /// <summary>
        /// Sum over all route entries. Example: PAL 10 placed on routes 3 and 7 gives 20 until
        /// EditPALWhenCopy sets them to 4 and 6, which gives 10.
        /// </summary>
        public int SumPALWhenCopy { get { return CustomersRoutesPalletDistribiution.Sum(p => p.Value); } }


        #endregion

        /// <summary>
        /// Fired wheneve any change happens to properties of any delivery in this customer
        /// </summary>
        [field: NonSerialized]
        public event EventHandler CustomerChanged;

        public DateTime PlanForDate { get; }

        #region Details that cannot be changed by user
        /// <summary>
        /// Holds the trimmed ID exactly as passed in, before any Groupage substitution. The tooltip
        /// compares it with ID to show the mapping.
        /// </summary>
        public string TechID { get; private set; }
        /// <summary>
        /// After construction this is the substituted TechShipToID when a Groupage row matches,
        /// otherwise the trimmed input ID.
        /// </summary>
        public string ID { get; private set; }
        public bool isTeldarel { get; }
        public string Name { get; private set; }
        /// <summary>
        /// Case-insensitive substring test on Name. It returns false for a null Name instead of
        /// throwing.
        /// </summary>
        public bool isAlpro => Name != null && Name.IndexOf("ALPRO", StringComparison.OrdinalIgnoreCase) >= 0;
        public string City { get; private set; }
        public string PostalCode { get; private set; }
        public string Address { get; private set; }
        public string PL0D { get; private set; }
        public string WarehouseID { get; private set; }
        /// <summary>
        /// Built from the GeneralMD record, or from null when no record exists, which leaves the
        /// schedule empty.
        /// </summary>
        public CustomerOrderSchedule OrderSchedule { get; private set; }
        /// <summary>
        /// Time-of-day text with the fixed date prefixes removed in the constructor. TimeWindows
        /// derives its default from it.
        /// </summary>
        private string TWOpen { get; }
        private string TWClose { get; }
        /// <summary>
        /// The constructor assigns a record on every path, with an empty GeneralMD when none is
        /// found, so LocalXDockID and LocalXDockName can read it without a null check unless it is
        /// later set to null.
        /// </summary>
        public GeneralMD LocalXDockRecord { get; set; }
        public string LocalXDockID
        {
            get
            {
                return LocalXDockRecord.ShipToID;
            }
        }
        public string LocalXDockName
        {
            get
            {
                return LocalXDockRecord.Name;
            }
        }
        public GeneralMD GlobalXDockRecord { get; set; }
        public string GlobalXDockID
        {
            get
            {
                return GlobalXDockRecord.ShipToID;
            }
        }
        public string GlobalXdockName
        {
            get
            {
                return GlobalXDockRecord.Name;
            }
        }
        /// <summary>
        /// The Teldarel branch of the constructor sets fixed values, the other branch copies TSPID
        /// and TSPName from master data, and they stay unset when no record exists.
        /// </summary>
        public long? TSPIDdefault { get; }
        public string TSPNameDefault { get; }
        #endregion

        #region Properties that are calculated on each change
        /// <summary>
        /// Number of Deliveries in this building block
        /// </summary>
        public int NumberOfDeliveries
        {
            get
            {
                return _Deliveries.Count;
            }
        }

        /// <summary>
        /// Weight of this Customer, based on Weight property of the deliveries
        /// </summary>
        public decimal Weight
        {
            get
            {
                // Recomputed on every read from the current deliveries. It is 0 for an empty
                // customer.
                return _Deliveries.Sum(d => d.Weight);
            }
        }

        /// <summary>
        /// Total number of pallet for all deliverires underneath this customer
        /// </summary>
        public int PAL
        {
            get
            {
                return _Deliveries.Sum(d => d.PAL);
            }
        }

        public bool PalChanged
        {
            get
            {
                // True as soon as any delivery's Changer reports a pallet change. It is false for
                // an empty list.
                foreach (var item in _Deliveries)
                {
                    if (item.Changer.HasNumberOfPalletsChanged == true)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
        
        /// <summary>
        /// Text to be shown when hovering with mouse cursor over this building block
        /// </summary>
        public string ToolTip
        {
            get
            {
                return GetToolTip();
            }
        }

        /// <summary>
        /// Delivery status based on delivery statuses in its deliveries
        /// </summary>
        public DeliveryStatus Status
        {
            get
            {
                // Picks the status with the lowest Rank among the deliveries, taking the first
                // delivery on ties. Example: deliveries Ready (4) and Ordered (2) give Ordered.
                // Deleted or Unknown (0) outrank everything. With no deliveries, Where yields
                // nothing, Min is never evaluated and the result is null.
                return _Deliveries.Where(d => d.Status.Rank == _Deliveries.Min(s => s.Status.Rank)).Select(d => d.Status).FirstOrDefault();
            }
        }

        /// <summary>
        /// This is the time that defines ASAP time for this delivery. In UK mode this is always of lenght 5, but in DE i might be longer, a.k.a
        /// if lenght if greater than 5, then it is interpreted as a DateTime
        /// </summary>
        public string TimeWindows
        {
            get
            {
                // An explicitly set value wins. A null or whitespace value falls back to deriving
                // the time from TWOpen. Example: a TWOpen that parses as a date-time at 7:45
                // becomes "07:45", then "0745" before validation. An unparsable long string is cut
                // to its first five characters.
                if (string.IsNullOrWhiteSpace(_TimeWindows))
                {
                    string OpenPart = TWOpen;
                    if (TWOpen.Length > 5)
                    {
                        DateTime newDate;
                        if (DateTime.TryParse(TWOpen, out newDate))
                        {
                            OpenPart = newDate.ToString("HH:mm");
                        }
                        else
                        {
                            OpenPart = OpenPart.Substring(0, 5);
                        }
                    }

                    OpenPart = OpenPart.Trim().Replace(":", "");

                    OpenPart = TimeValidator.ValidateTime(OpenPart);

                    return OpenPart;
                }
                return _TimeWindows;
            }
            set
            {
                // Validated with nulls allowed. Storing an empty or whitespace value makes the
                // getter go back to the derived TWOpen time.
                string ValidOpenPart = TimeValidator.ValidateTime(value, allowNull: true);

                _TimeWindows = ValidOpenPart;

                NotifyPropertyChanged("TimeWindows");
            }
        }
        private string _TimeWindows;

        /// <summary>
        /// Changed only by RouteMovement. While copies exist, removing one copy leaves it true.
        /// </summary>
        public bool IsOnRoute
        {
            get;
            private set;
        }

        /// <summary>
        /// Set through BuildMovement, which RouteMovement also calls with false whenever the
        /// customer is fully taken off a route.
        /// </summary>
        public bool IsBuilt
        {
            get; private set;
        }

        public bool IsPrimary { get; }

        /// <summary>
        /// Created in the constructor after all master data fields are assigned, since it receives
        /// this customer.
        /// </summary>
        public Distance Distance { get; }
        public Prices Prices { get; }
        #endregion
        
        #region INotifyPropertyChanged Members
        [field: NonSerialized()]
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        /// <summary>
        /// inofrmation about plod read from database
        /// </summary>
        [NonSerialized]
        MD_PLOD _PlodInfo;
        /// <summary>
        /// Returns the value cached by the constructor. When the cache is null, as after
        /// deserialization, it queries the database on each read without storing the result.
        /// </summary>
        public MD_PLOD PlodInfo
        {
            get
            {
                if (_PlodInfo == null)
                {
                    return GetPlodInfo();
                }
                else
                {
                    return _PlodInfo;
                }
            }
        }

        /// <summary>
        /// Order matters. The ID is resolved first, master data fields are filled from it, and PLOD
        /// info, Distance and Prices are created last so they can read those fields. An Errors
        /// record is saved for a missing customer record or missing cross-dock.
        /// </summary>
        public Customer(string CustomerID, bool isTeldarel, DateTime planForDate, string teldarelStaticRoute = "")
        {
            // Trimmed before the Groupage and GeneralMD lookups, which compare ShipToID for
            // equality. SingleOrDefault throws if more than one row matches.
            ID = CustomerID.Trim();
            this.isTeldarel = isTeldarel;
            this.CustomersRoutesPalletDistribiution = new Dictionary<int, int>();
            this.PlanForDate = planForDate;
            this._Deliveries = new List<Delivery>();

            using (var db = new LocalDB())
            {
                Groupage substitute = db.Groupages.Where(g => g.ShipToID == ID).SingleOrDefault();
                // TechID keeps the pre-substitution ID, and ID may be replaced on the next lines.
                TechID = ID;
                if (substitute != null)
                {
                    ID = substitute.TechShipToID;
                }

                // Looks up by the possibly substituted ID, so a Groupage match takes master data
                // from its TechShipToID.
                GeneralMD Record = db.GeneralMDs.Where(r => r.ShipToID == ID).SingleOrDefault();

                if (Record != null)
                {
                    Name = Record.Name;
                    City = Record.City;
                    PostalCode = Record.ZipCode;
                    Address = Record.Street;

                    // Teldarel customers take the static route passed by the caller and derive the
                    // warehouse from it. A route matching neither code leaves WarehouseID null.
                    if (isTeldarel)
                    {
                        PL0D = teldarelStaticRoute;
                        if (string.Compare(teldarelStaticRoute.Trim(), "PL0A00", ignoreCase: true) == 0)
                        {
                            WarehouseID = "994";
                        }

                        if (string.Compare(teldarelStaticRoute.Trim(), "PL0A01", ignoreCase: true) == 0)
                        {
                            WarehouseID = "694";
                        }

                        TSPIDdefault = 20162413;
                        TSPNameDefault = "Fresh";
                    }
                    else
                    {
                        // Non-Teldarel customers take route, warehouse and default TSP straight
                        // from master data.
                        PL0D = Record.StaticRoute;
                        WarehouseID = Record.WarehouseID;
                        TSPIDdefault = Record.TSPID;
                        TSPNameDefault = Record.TSPName;
                    }

                    OrderSchedule = new CustomerOrderSchedule(Record);

                    // Blank values are normalised to empty strings on the record. A blank TWTo
                    // leaves TWClose unassigned.
                    if (string.IsNullOrWhiteSpace(Record.TWFrom))
                    {
                        Record.TWFrom = "";
                        TWOpen = Record.TWFrom;
                    }
                    else
                    {
                        // Removes those fixed date prefixes in three formats, so only the time
                        // part remains for TimeWindows parsing.
                        TWOpen = Record.TWFrom.Replace("30/12/1899 ", "").Replace("30.12.1899 ", "").Replace("12/30/1899 ", "");
                    }

                    if (string.IsNullOrWhiteSpace(Record.TWTo))
                    {
                        Record.TWTo = "";
                    }
                    else
                    {
                        TWClose = Record.TWTo.Replace("30/12/1899 ", "").Replace("30.12.1899 ", "").Replace("12/30/1899 ", "");
                    }

                    // The customer's own cross-dock is looked up first. For Teldarel the
                    // warehouse-specific override below is applied only when this lookup succeeds.
                    GeneralMD localXDock = db.GeneralMDs.Where(md => md.ShipToID == Record.LocalXdockID).SingleOrDefault();

                    if (localXDock != null)
                    {
                        // The override depends on WarehouseID as derived above. The four-argument
                        // constructor changes WarehouseID only after this has run.
                        if (isTeldarel)
                        {
                            if (string.Compare(WarehouseID, "994", ignoreCase: true) == 0)
                            {
                                LocalXDockRecord = db.GeneralMDs.Where(md => md.ShipToID == "CHILI0006").SingleOrDefault();
                            }

                            if (string.Compare(WarehouseID, "694", ignoreCase: true) == 0)
                            {
                                LocalXDockRecord = db.GeneralMDs.Where(md => md.ShipToID == "CHILI0001").SingleOrDefault();
                            }
                            //magazyn nieznany albo bez xDocka w danych podstawowych: xDock klienta z General MD
                            LocalXDockRecord ??= localXDock;
                        }
                        else
                        {
                            LocalXDockRecord = localXDock;
                        }
                    }
                    else
                    {
                        // An empty GeneralMD keeps LocalXDockID and LocalXDockName from
                        // dereferencing null.
                        LocalXDockRecord = new GeneralMD();
                        Errors err = new Errors(this, "Brak zdefiniowanego xDock Local dla tego klienta w General MD");
                        err.SaveRecord();
                    }

                    // Same resolution as the local cross-dock, applied to the global cross-dock ID
                    // from the record.
                    GeneralMD globalXDock = db.GeneralMDs.Where(md => md.ShipToID == Record.GlobalXdockID).SingleOrDefault();

                    if (globalXDock != null)
                    {
                        if (isTeldarel)
                        {

                            if (string.Compare(WarehouseID, "994", ignoreCase: true) == 0)
                            {
                                GlobalXDockRecord = db.GeneralMDs.Where(md => md.ShipToID == "CHILI0006").SingleOrDefault();
                            }

                            if (string.Compare(WarehouseID, "694", ignoreCase: true) == 0)
                            {
                                GlobalXDockRecord = db.GeneralMDs.Where(md => md.ShipToID == "CHILI0001").SingleOrDefault();
                            }
                            //magazyn nieznany albo bez xDocka w danych podstawowych: xDock klienta z General MD
                            GlobalXDockRecord ??= globalXDock;
                        }
                        else
                        {
                            GlobalXDockRecord = globalXDock;
                        }
                    }
                    else
                    {
                        Errors err = new Errors(this, "Brak zdefiniowanego xDock Global dla tego klienta w General MD");
                        err.SaveRecord();

                        GlobalXDockRecord = new GeneralMD();
                    }
                }
                else
                {
                    // No master data is found. Text fields become empty strings, and only the
                    // Teldarel branch can still derive a route and warehouse.
                    Name = string.Empty;
                    City = string.Empty;
                    PostalCode = string.Empty;
                    Address = string.Empty;

                    if (isTeldarel)
                    {
                        PL0D = teldarelStaticRoute;
                        if (string.Compare(teldarelStaticRoute.Trim(), "PL0A00", ignoreCase: true) == 0)
                        {
                            WarehouseID = "994";
                        }

                        if (string.Compare(teldarelStaticRoute.Trim(), "PL0A01", ignoreCase: true) == 0)
                        {
                            WarehouseID = "694";
                        }
                    }
                    else
                    {
                        PL0D = string.Empty;
                        WarehouseID = string.Empty;
                    }

                    // Passing a null record makes the schedule return early with no scheduled days
                    // and zero average weight.
                    OrderSchedule = new CustomerOrderSchedule(Record);

                    TWOpen = string.Empty;
                    TWClose = string.Empty;

                    Errors err = new Errors(this, "No MD for this customer");
                    err.SaveRecord();

                    LocalXDockRecord = new GeneralMD();
                    GlobalXDockRecord = new GeneralMD();
                }

                // PL0D is final at this point, so the cached PLOD info matches it.
                _PlodInfo = GetPlodInfo();

                this.Distance = new Distance(this);
                this.Prices = new Prices(this);
            }
        }

        /// <summary>
        /// Runs the full constructor with an empty Teldarel route and then overwrites WarehouseID.
        /// Cross-dock choices made from the earlier WarehouseID are not redone.
        /// </summary>
        public Customer(string CustomerID, string WarehouseID, bool isTeldarel, DateTime planForDate) : this(CustomerID, isTeldarel, planForDate, "")
        {
            this.WarehouseID = WarehouseID;
        }

        /// <summary>
        /// Returns the MD_PLOD row for PL0D. When PL0D is blank or no row matches, it returns an
        /// unsaved placeholder whose fields are "U", with PLOD kept when PL0D was set.
        /// </summary>
        private MD_PLOD GetPlodInfo()
        {
            using (LocalDB db = new LocalDB())
            {
                if (!string.IsNullOrWhiteSpace(PL0D))
                {
                    MD_PLOD plod = db.MD_PLOD.Where(p => p.PLOD == PL0D).SingleOrDefault();

                    if (plod != null)
                    {
                        return plod;
                    }
                    else
                    {
                        MD_PLOD newPlod = new MD_PLOD();

                        newPlod.PLOD = PL0D;
                        newPlod.DC = "U";
                        newPlod.Paczka = "U";
                        newPlod.Region = "U";

                        return newPlod;
                    }
                }
                else
                {
                    MD_PLOD newPlod = new MD_PLOD();

                    newPlod.PLOD = "U";
                    newPlod.DC = "U";
                    newPlod.Paczka = "U";
                    newPlod.Region = "U";

                    return newPlod;
                }
            }
        }

        /// <summary>
        /// A day counts as scheduled when CustomerOrderSchedule added it, which happens only when
        /// the matching Del column is non-blank.
        /// </summary>
        public bool IsOrderScheduled(DayOfWeek day)
        {
            if (this.OrderSchedule.AveragePalletSizePerDay.Keys.Contains(day))
            {
                return true;
            }

            return false;
        }

        public int GetAverageOrderSizeInPallets(DayOfWeek day)
        {
            if (this.OrderSchedule.AveragePalletSizePerDay.Keys.Contains(day))
            {
                // The day key is known to exist, so Single returns its value, which is 0 when the
                // size column did not parse.
                return this.OrderSchedule.AveragePalletSizePerDay.Where(k => k.Key == day).Single().Value;
            }

            return 0;

        }

        /// <summary>
        /// Pallets for the day times the average pallet weight. Example: 3 pallets at 450 gives
        /// 1350. Unscheduled days give 0.
        /// </summary>
        public decimal GetAverageOrderSizeInWeight(DayOfWeek day)
        {
            if (this.OrderSchedule.AveragePalletSizePerDay.Keys.Contains(day))
            {
                return this.OrderSchedule.AveragePalletSizePerDay.Where(k => k.Key == day).Single().Value * this.OrderSchedule.PalletAverageWeight;
            }

            return 0M;


        }

        /// <summary>
        /// Always raises the full change notification set, even when the value is unchanged.
        /// </summary>
        public void BuildMovement(bool isBuilt)
        {
                IsBuilt = isBuilt;
            
            NotifyCustomerChanged();
        }

        /// <summary>
        /// flag building block as placed on route, and tell all deliveries, that  they have also been placed on route
        /// </summary>
        /// <param name="isOnRoute"></param>
        public void RouteMovement(bool isOnRoute, Route route, bool RemovePalletDistribution = true)
        {
            // Taking off a copy only decrements the counter and leaves IsOnRoute set. HasCopy
            // clears when the count reaches zero. Adding, or removing with no copies left, updates
            // IsOnRoute directly.
            if (HasCopy && !isOnRoute)
            {
                NumberOfCopies--;
                if (NumberOfCopies == 0)
                {
                    HasCopy = false;
                }
            }
            else
            {
                IsOnRoute = isOnRoute;

                // Leaving a route also resets IsBuilt, which raises a change notification before
                // the one at the end.
                if (!isOnRoute)
                {
                    BuildMovement(false);
                }
            }

            // Removal drops this route's pallet entry unless the caller keeps it. Every other
            // call, including a removal that keeps the entry, adds an entry seeded with the
            // current PAL if the route has none.
            if (isOnRoute == false && RemovePalletDistribution == true)
            {
                CustomersRoutesPalletDistribiution.Remove(route.ID);
            }
            else if (CustomersRoutesPalletDistribiution.ContainsKey(route.ID) == false)
            {
                CustomersRoutesPalletDistribiution.Add(route.ID, this.PAL);
            }

            NotifyCustomerChanged();
        }

        /// <summary>
        /// Only existing route entries are updated. An unknown route ID is ignored.
        /// </summary>
        public void EditPALWhenCopy(int routeID, int pal)
        {
            if (CustomersRoutesPalletDistribiution.ContainsKey(routeID))
            {
                CustomersRoutesPalletDistribiution[routeID] = pal;
            }
        }

        /// <summary>
        /// Returns 0 for a route that has no entry.
        /// </summary>
        public int GetPalForRouteWhenCopy(int routeID)
        {
            if (CustomersRoutesPalletDistribiution.ContainsKey(routeID))
            {
                return CustomersRoutesPalletDistribiution[routeID];
            }

            return 0;
        }

        public void AddDelivery(Delivery newDel)
        {
            // The delivery is re-pointed to this customer before the duplicate check, so even a
            // duplicate that is not added ends up referencing this customer.
            newDel.ChangeCustomerReference(this);

            // Adds and subscribes only when no equal delivery is present, which keeps one handler
            // per stored delivery.
            if (Deliveries.Any(d=> new DeliveryEqualityComparer().Equals(d, newDel)) == false)
            {
                this.Deliveries.Add(newDel);
                newDel.DeliveryChanged += Del_DeliveryChanged;
            }

            NotifyCustomerChanged();
        }

        /// <summary>
        /// Unsubscribes the handler whether or not the delivery was in the list.
        /// </summary>
        public void RemoveDelivery(Delivery Del)
        {
            Deliveries.Remove(Del);
            Del.DeliveryChanged -= Del_DeliveryChanged;

            NotifyCustomerChanged();
        }

        public void MergeCustomers(Customer customerToMerge)
        {
            // Merging a customer into itself is skipped. Otherwise every delivery is re-pointed,
            // added and subscribed with no duplicate check, unlike AddDelivery.
            if (!customerToMerge.Equals(this))
            {
                foreach (Delivery del in customerToMerge.Deliveries)
                {
                    del.ChangeCustomerReference(this);
                    Deliveries.Add(del);
                    del.DeliveryChanged += Del_DeliveryChanged;
                }

                NotifyCustomerChanged();
            }
        }

        /// <summary>
        /// Relays any delivery change so bindings on the derived totals refresh.
        /// </summary>
        private void Del_DeliveryChanged(object sender, EventArgs e)
        {
            NotifyCustomerChanged();
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is passed.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Raises PropertyChanged for every computed property, since any delivery change can affect
        /// all of them, and then raises CustomerChanged.
        /// </summary>
        protected virtual void NotifyCustomerChanged()
        {
            NotifyPropertyChanged("Deliveries");
            NotifyPropertyChanged("Status");
            NotifyPropertyChanged("ToolTip");
            NotifyPropertyChanged("Weight");
            NotifyPropertyChanged("PAL");
            NotifyPropertyChanged("IsOnRoute");
            NotifyPropertyChanged("IsBuilt");
            NotifyPropertyChanged("PalChanged");

            CustomerChanged?.Invoke(this, EventArgs.Empty);
        }

        private string GetToolTip()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"Customer Name: {this.Name}");

            // When a Groupage substitution happened, shows the substituted ID followed by the ID
            // originally passed in.
            if (this.TechID != ID)
            {
                sb.AppendLine($"SAP Number: {ID} --> {TechID}");
            }
            else
            {
                sb.AppendLine($"SAP Number: {ID}");
            }
            
            sb.AppendLine($"Default Plod: {this.PL0D}");
            sb.AppendLine($"is Teldarel: {this.isTeldarel}");
            sb.AppendLine($"Default TSP: {this.TSPIDdefault}");
            sb.AppendLine($"Weight {this.Weight.ToString("#.00")} KG");
            sb.AppendLine($"PAL from Deliveries: {this.PAL}");
            sb.AppendLine($"Time Windows in General MD: {this.TWOpen} - {this.TWClose}");            
           
            sb.AppendLine($"Statuses:");
            foreach (var del in _Deliveries)
            {
                // PalChanged covers the whole customer, so when any delivery changed, every line
                // shows its previous pallet count.
                if (this.PalChanged)
                {
                    sb.AppendLine($"Delivery {del.DeliveryID} has {del.PAL} pallets and status {del.Status.Status}, previously was {del.Changer.OldNumberOfPallets} pallets, current weight {del.Weight.ToString("#.00")}");
                }
                else
                {
                    sb.AppendLine($"Delivery {del.DeliveryID} has {del.PAL} pallets and status {del.Status.Status}, Weight {del.Weight.ToString("#.00")}");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Delegates to CustomerEqualityComparer. A non-Customer argument is passed as null.
        /// </summary>
        public override bool Equals(object obj)
        {
            var comparer = new CustomerEqualityComparer();
            return comparer.Equals(this, obj as Customer);
        }

        /// <summary>
        /// Hashes the concatenation of ID and PL0D.
        /// </summary>
        public override int GetHashCode()
        {
            return (ID + PL0D).GetHashCode();
        }
    }

    /// <summary>
    /// Per-weekday average order sizes and the average pallet weight, read from a GeneralMD record.
    /// A null record leaves the dictionary empty and the weight 0.
    /// </summary>
    [Serializable]
    public class CustomerOrderSchedule
    {
        public CustomerOrderSchedule(DWH.GeneralMD record)
        {
            if (record == null)
            {
                return;
            }

            decimal xyz;

            // Concatenating with "" turns a null value into an empty string, and any unparsable
            // value gives 0.
            if (decimal.TryParse(record.PalAvgWeight + "", out xyz))
            {
                _PalletAverageWeight = xyz;
            }
            else
            {
                _PalletAverageWeight = 0M;
            }

            // For each weekday, reflection reads properties named after the day, such as DelMonday
            // and AvgDelSizeMonday. Single throws if a schedule property is missing.
            foreach (var day in Enum.GetValues(typeof(DayOfWeek)).OfType<DayOfWeek>().ToList())
            {
                var ScheduleColumnName = "Del" + day.ToString();
                var ValueColumnName = "AvgDelSize" + day.ToString();

                var props = record.GetType().GetProperties();

                var scheduleColumn = props.Single(p => p.Name == ScheduleColumnName).GetValue(record, null)?.ToString();
                if (!string.IsNullOrWhiteSpace(scheduleColumn))
                {
                    int sss;

                    // A scheduled day whose size does not parse as an int is still added, with 0
                    // pallets.
                    if (int.TryParse(props.SingleOrDefault(p => p.Name == ValueColumnName).GetValue(record, null)?.ToString() ?? "", out sss))
                    {
                        this.AveragePalletSizePerDay.Add(day, sss);
                    }
                    else
                    {
                        this.AveragePalletSizePerDay.Add(day, 0);
                    }

                }

            }
        }

        private readonly decimal _PalletAverageWeight;
        public decimal PalletAverageWeight => _PalletAverageWeight;

        /// <summary>
        /// Keys present are exactly the scheduled days. Customer.IsOrderScheduled and the
        /// average-size methods read it.
        /// </summary>
        public Dictionary<DayOfWeek, int> AveragePalletSizePerDay = new Dictionary<DayOfWeek, int>();
    }

    /// <summary>
    /// Delivery status, name of the status and visual representation (color). Defined statically in DeliveryStatuses class.
    /// </summary>
    [Serializable]
    public class DeliveryStatus
    {
        public string Status { get; }
        public System.Windows.Media.Color Color { get; }
        /// <summary>
        /// Customer.Status picks the lowest rank among a customer's deliveries.
        /// </summary>
        public int Rank { get; }

        public DeliveryStatus(string Status, System.Windows.Media.Color Color, int Rank)
        {
            this.Status = Status;
            this.Color = Color;
            this.Rank = Rank;
        }
    }

    /// <summary>
    /// Shared status instances. Ranks run from 1 for Schedule to 5 for Merged.
    /// </summary>
    [Serializable]
    public static class DeliveryStatuses
    {
        public static DeliveryStatus OnSchedule = new DeliveryStatus("Schedule", System.Windows.Media.Colors.LightGray, 1);
        public static DeliveryStatus Ordered = new DeliveryStatus("Order", System.Windows.Media.Colors.LightSkyBlue, 2);
        public static DeliveryStatus Picking = new DeliveryStatus("Picking", System.Windows.Media.Colors.DeepSkyBlue, 3);
        public static DeliveryStatus Ready = new DeliveryStatus("Ready", System.Windows.Media.Colors.LawnGreen, 4);
        public static DeliveryStatus Merged = new DeliveryStatus("Merged", System.Windows.Media.Colors.LemonChiffon, 5);
        /// <summary>
        /// Deleted and Unknown share rank 0, so either one determines a customer's status over all
        /// other statuses.
        /// </summary>
        public static DeliveryStatus Deleted = new DeliveryStatus("Deleted", System.Windows.Media.Colors.OrangeRed, 0);
        public static DeliveryStatus Unknown = new DeliveryStatus("Unknown", System.Windows.Media.Colors.MediumVioletRed, 0);
    }

    /// <summary>
    /// Copies one DaneHIP record into an immutable object.
    /// </summary>
    [Serializable]
    public class HIP
    {
        public HIP(DWH.DaneHIP HipRecord)
        {
            // Each nullable field is read with .Value, which throws when it is null, and numeric
            // fields are converted with explicit casts.
            DeliveryID = (long)HipRecord.OrderID.Value;
            MergingID = HipRecord.MergingID.Value;
            Preformatting = HipRecord.Preformatting.Value;
            PalMD = (int)HipRecord.PalMD.Value;
            Pal = (int)HipRecord.Pal.Value;
            Weight = HipRecord.Weight.Value;
            Status = (byte)HipRecord.Status.Value;

            Car = HipRecord.Car.Value;
            CarLayout = HipRecord.CarLayout;
            OrderType = HipRecord.OrderType;
            OrderTime = HipRecord.OrderTime.Value;
            RDD = HipRecord.RequestDelDate.Value;
            CustomerOrderID = HipRecord.CustomerOrderID;
        }

        public long DeliveryID { get; }
        public long MergingID { get; }
        public bool Preformatting { get; }
        public int PalMD { get; }
        public int Pal { get; }
        public decimal Weight { get; }
        public byte Status { get; }
        public long Car { get; }
        public string CarLayout { get; }
        public string OrderType { get; }
        public DateTime OrderTime { get; }
        public DateTime RDD { get; }
        public string CustomerOrderID { get; }
    }
}
