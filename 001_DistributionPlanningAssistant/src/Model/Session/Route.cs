/*
 * Keeps one planned delivery route: an ordered list of Stop objects for a plan date, with load and
 * unload times, driver, carrier (TSP) and cross-dock settings, and derives pallet, weight and
 * price totals from those stops. Stops enter through AddStop, which merges a customer already on
 * the route instead of inserting it again. They leave through RemoveStop, which also searches the
 * children of cross-dock parent stops. Each list change goes through NotifyChangesOnRoute, which
 * renumbers the stops and then raises PropertyChanged for every derived total. SAP copies four
 * fields of a DaneSAP record into read-only properties.
 */
using DistributionPlanningAssistant.DWH;
using DistributionPlanningAssistant.Model.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DistributionPlanningAssistant.Model.Session
{
    [Serializable]
    public class Route : INotifyPropertyChanged
    {
        [field:NonSerializedAttribute()] //to nie jest chciane, aby się eventy serializowały
        public event PropertyChangedEventHandler PropertyChanged;
        [field: NonSerialized()]//to nie jest chciane, aby się eventy serializowały
        public event EventHandler StopsListHasChanged;
        
        #region number of routes & ID
        /// <summary>
        /// Shared by all routes in the process; each constructor increments it and takes the new
        /// value as its ID, so routes are numbered 1, 2, 3 in creation order.
        /// </summary>
        private static Int32 NumberOfRoutes; //klasa ma wiedzieć ile wystąpień tej klasy zostało stworzonoych
        public Int32 ID { get; }
        #endregion
        #region routes list

        /// <summary>
        /// Used only by NotifyPalOnCopyHasChanged, which must reach every route in the model.
        /// </summary>
        private DataModel model;
        #endregion

        #region constructor
        public Route(string StaticName, DateTime PlanForDate, DataModel model)
        {
            this.model = model;
            NumberOfRoutes++;
            this.ID = NumberOfRoutes;
            Stops = new List<Stop>();            
            StaticRouteName = StaticName;
            this.PlanForDate = PlanForDate;
            // For a plan date at midnight the load time becomes 05:00 that day and the unload date
            // midnight of the next day; LoadDateTime goes through its setter, so its midnight rule
            // applies here too.
            LoadDateTime = new DateTime(PlanForDate.Ticks).AddHours(5);
            UnloadDate = new DateTime(PlanForDate.AddDays(1).Ticks);
        }
        #endregion

        #region private methods

        /// <summary>
        /// Wszystkie właściwości, które muszą się odświerzyć po właściwie którymś z reguły tych :
        /// Stops - dodanie lub usunięcie sklepu
        /// </summary>
        private void NotifyChangesOnRoute()
        {
            //trigger na przeliczenie SLA
            OnStopsListHasChanged(EventArgs.Empty);
            // These are the properties whose values are computed from Stops; a new total that
            // reads Stops must be listed here or bound views keep showing the old value.
            NotifyPropertyChanged("Warehouse");
            NotifyPropertyChanged("PalletsSum");
            NotifyPropertyChanged("KMPrice");
            NotifyPropertyChanged("LocalXDockPrice");
            NotifyPropertyChanged("RoutePrice");
            NotifyPropertyChanged("CentralXDockPrice");
            NotifyPropertyChanged("Weight");
        }
        #endregion

        #region public readonly props
        /// <summary>
        /// The reference is fixed but the list is changed in place by AddStop, RemoveStop and by
        /// Stop's cross-dock logic; a stop's position plus one is its Sequence.
        /// </summary>
        public List<Stop> Stops { get; }
        #endregion

        #region Public Properties

        public string StaticRouteName { get; set; }
        public string RouteName { get; set; }

        private string _Annotation;
        public string Annotation
        {
            get { return _Annotation; }
            set
            {
                _Annotation = value;
                NotifyPropertyChanged();
            }
        }

        public bool isBuildRoute { get; private set; }
        public bool isBuildNotReported
        {
            get
            {
                return isBuildRoute && !this.WasReported;
            }
        }
        public bool isBuildAndReported
        {
            get
            {
                return isBuildRoute && this.WasReported;
            }
        }
        private string _Warehouse;
        public string Warehouse
        {
            get
            {
                // Taken from the first stop's customer on the first read that finds stops and then
                // cached, so later reordering or removal does not change it; it stays null while
                // the route is empty and nothing was assigned.
                if (_Warehouse == null && this.Stops.Count>0)
                {                    
                    _Warehouse = this.Stops[0].Customer.WarehouseID;
                }
                return _Warehouse;
            }
            set { _Warehouse = value; }
        }
        private Int32 _TruckCapacity = 33;
        public Int32 TruckCapacity
        {
            get { return this._TruckCapacity; }
            set
            {
                this._TruckCapacity = value;
                NotifyPropertyChanged();
                // PalletsSum is raised as well so its bound display refreshes together with the
                // capacity.
                NotifyPropertyChanged("PalletsSum");
            }
        }
        public decimal PalletsSum
        {
            get
            {
                // Ordinary stops count their own PAL and cross-dock parents count their children's
                // PAL. For example, stop A with 4 and a parent with children of 3 and 2 give 4 + 5
                // = 9. Stops flagged as going through the local cross-dock are left out of the
                // first sum.
                return (this.Stops.Where(s=>!s.isXdockStop && !s.IsGoingThroughtXDockLocal).Sum(s=>s.PAL))+(this.Stops.Where(s=>s.isXdockStop).Sum(s=>s.XdocPalSum));
                
            }
        }
        public decimal Weight
        {
            get
            {
                // Same selection rule as PalletsSum, applied to customer weight.
                return (this.Stops.Where(s=>!s.isXdockStop && !s.IsGoingThroughtXDockLocal).Sum(s=>s.Customer.Weight))+(this.Stops.Where(s=>s.isXdockStop).Sum(s=>s.XdocWeightSum));
            }
        }

        /// <summary>
        /// Set only through SetTSP; AddStop also copies it onto the customer of each stop it adds.
        /// </summary>
        public TSP SelectedTSP { get; private set; }

        //XDock Category
        #region X Dock 
        private bool _IsXdockCentral;
        public bool IsXDockCentral
        {
            get
            {
                return this._IsXdockCentral;
            }
            set
            {
                this._IsXdockCentral = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged("RoutePrice");
                NotifyPropertyChanged("CentralXDockPrice");
                // Each stop is told so that its IsXdockLocalOrCentral value is re-read.
                this.Stops.ForEach(s => s.NotifyRouteIsXdockChange());
            }
        }
        public GeneralMD SelectedXDockCentral { get; set; }
       
        public decimal KMPrice
        {
            get
            {
                try
                {
                    // The kilometre price of the last stop that does not go through the local
                    // cross-dock stands for the whole route. With no such stop, Last throws and
                    // the price is 0.
                    return this.Stops.Where(s => !s.IsGoingThroughtXDockLocal).Last().Customer.Prices.PriceKM;
                }
                catch (InvalidOperationException)
                {
                    return 0;
                }
                
            }
        }
        public decimal LocalXDockPrice
        {
            get
            {
                
                // Sum of PriceXDockLocal over the children of every cross-dock parent stop.
                return this.Stops.Where(s=>s.isXdockStop).Sum(s=>s.XdocCostSum);
            }
        }
        public decimal CentralXDockPrice
        {
            get
            {
                // Sum of PriceXDockGlobal over the customers of all stops in the list, including
                // the customers of parent stops themselves.
                return this.Stops.Sum(s=>s.XDockGlobalSum);
            }
        }
        public decimal RoutePrice
        {
            get
            {
                // A centrally cross-docked route is priced only by its central cross-dock charges.
                // Otherwise the kilometre price of 120 with local charges of 30 gives 150.
                if (this.IsXDockCentral)
                {
                    return this.CentralXDockPrice;
                }
                else
                {
                    return this.KMPrice + this.LocalXDockPrice;
                }
            }
        }
        public bool WasReported
        {
            get { return this._WasReported; }
            set { _WasReported = value;
                // The two combined flags depend on this one, so they are raised together with it.
                NotifyPropertyChanged();
                NotifyPropertyChanged("isBuildAndReported");
                NotifyPropertyChanged("isBuildNotReported");
            }
        }
                
        private bool _WasReported { get; set; }
        #endregion
        //==== XDock Category End

        //==== Time Category
        #region Time
        private DateTime _UnloadDate;
        public DateTime UnloadDate
        {
            get { return _UnloadDate; }
            set
            {
                _UnloadDate = value;
                NotifyPropertyChanged();
            }
        }
        //Load Date
        private DateTime _LoadDateTime;
        public string LoadTime
        {
            get
            {
                // Four-digit hours and minutes, for example "0730".
                return this.LoadDateTime.ToString("HHmm");
            }
            set
            {
                // The first four characters are parsed as hour and minute on the current load day,
                // for example "0730" gives 07:30. The second is set to 1 so the LoadDateTime
                // setter can tell a typed "0000" from a bare date. A string shorter than four
                // characters or with non-digits throws from Substring or int.Parse.
                LoadDateTime = new DateTime(LoadDateTime.Year,
                                            LoadDateTime.Month,
                                            LoadDateTime.Day,
                                            int.Parse(value.Substring(0, 2)),
                                            int.Parse(value.Substring(2, 2)),
                                            1
                                            );
            }
        }
        public DateTime LoadDateTime
        {
            get { return _LoadDateTime; }
            set {
                // A midnight value with second 1 came from LoadTime and is stored as midnight with
                // second 0. A midnight value with any other second is treated as a bare date: it
                // keeps the previous hour and minute on the new day, so an earlier 05:00 stays
                // 05:00. Any other value is stored unchanged, seconds included.
                if (value.Hour == 0 && value.Minute==0)
                {
                    if (value.Second == 1)
                    {
                        this._LoadDateTime = new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute,0);

                    }
                    else
                    {
                        this._LoadDateTime = new DateTime(value.Year, value.Month, value.Day, _LoadDateTime.Hour, _LoadDateTime.Minute, 0);
                    }
                    
                }
                else
                {
                    this._LoadDateTime = value;
                }
                
                NotifyPropertyChanged();
            }
        }


        #endregion
        //==== Time Category End

        //PLAN For Date
        public DateTime PlanForDate { get; }
        private string _DriverName;
        public string DriverName
        {
            get
            {
                return _DriverName;
            }
            set
            {
                // Stored upper-cased.
                _DriverName = value.ToUpper();
                NotifyPropertyChanged();
            }
        }
        #endregion

        #region Add Movement chanages

        /// <summary>
        /// Metoda, która przyjmuje sklep z wartościami standardowymi
        /// Tsp jest z aktualnego powiązania
        /// Dodawany sklep jest na końcu trasy
        /// !!!XDocking nie jest załączony
        /// </summary>
        /// <param name="customer"></param>
        public void AddStop(Customer customer)
        {
            // Passing Count as the position appends the stop at the end of the route.
            AddStop(customer, this.Stops.Count);
        }
        public void AddStop(Customer Customer, int AtPosition)
        {
            //Tworzy nowy kurs wg. standardów
            Stop addedStop = new Stop(this, Customer);

            ///jeżeli na trasie nie znaleziono klienta jednocześnie z lokalizacją i dostawami, nastąpi
            ///wprowadzenie sklepu do trasy
            AddStop(addedStop, AtPosition);
        }

        public void AddStop(Stop stop, Int32 AtPosition)
        {
            ///Kiedy sklep bedzie przenoszony, wymusza na nim zaktualizowanie RefereceCustomers
            ///Uzupełniane są dane z customer Table
            /// Jeżeli istnieje taki sklep, nic nie zmienia, ale wywoła event na mergowanie Customerów
            /// Jeżeli takiego sklepu nie ma, zaktualizuje referencje do tego na nowych danych,
            /// ale nie doda do customers.
            Customer stopsCustomer = stop.Customer;

            // The subscription is made before the duplicate check, so it happens on both the merge
            // path and the insert path.
            stopsCustomer.CustomerChanged += Customer_CustomerChanged;
            // HasCustomerByID searches top-level stops and all cross-dock children by ID and
            // isTeldarel. When a match is found, only the customers are merged; the passed stop is
            // not put into the list.
            if (this.HasCustomerByID(stop.Customer, out Customer foundCustomer))
            {
                //Jeżeli klient już istanie należy połączyć istniejący obiekt z dodanym
                foundCustomer.MergeCustomers(stopsCustomer);
            }
            else
            {           
                //zmienia referencje dodanego sklepu na aktualną trasę
                stop.ChangeRouteRef(this);

                ///Insert na okreslona pozycje lub jeżeli to nie jest dozwoloan pozycja,
                /// add na koniec kolekcji
                if (AtPosition >= 0 && AtPosition < this.Stops.Count)
                {
                    this.Stops.Insert(AtPosition, stop);
                }
                else
                {
                    this.Stops.Add(stop);
                }
            }
            // The TSP, the notifications and RouteMovement run on both paths, merged or inserted.
            stop.Customer.Prices.Tsp = this.SelectedTSP;
            this.NotifyChangesOnRoute();
            stop.Customer.RouteMovement(true, this,true);
        }

        private void Customer_CustomerChanged(object sender, EventArgs e)
        {
            this.NotifyChangesOnRoute();
        }


        /// <summary>
        /// The stop is removed first, so TargetPosition counts in the shortened list. Moving A to 2
        /// in [A, B, C] leaves [B, C], where 2 equals Count, so A is appended and the result is [B,
        /// C, A].
        /// </summary>
        public void MoveStop(Stop stop, int TargetPosition, bool InternalMovement=false)
        {
            var OldPosition=  Stops.IndexOf(stop);
            if (stop.Customer.HasCopy)
            {
                // The copy count is raised before the remove and add pair, so both RouteMovement
                // calls see the raised value.
                stop.Customer.NumberOfCopies++;
            }
            RemoveStop(stop.Customer,InternalMovement);
            AddStop(stop, TargetPosition);
        }
        #endregion

        #region Remove from route

        public void RemoveStop(Customer customer, bool InternalMovement=false)
        {
            // Matches top-level stops by ID and isTeldarel and takes the first one.
            var removedStop = this.Stops.Where(s => s.Customer.ID == customer.ID && s.Customer.isTeldarel == customer.isTeldarel).FirstOrDefault();

            if (removedStop!=null)
            {
                // Unsubscribing first keeps the removed stop from being renumbered by this route's
                // later list changes.
                removedStop.UnsubscribeFromUpdateSequence();
                this.Stops.Remove(removedStop);
                if (InternalMovement)
                {
                    // jeżeli to internal movement
                    customer.RouteMovement(false, this, false);
                }
                else
                {
                    //jeżeli to jest zwykłe usnięcie
                    customer.RouteMovement(false, this,true);
                }

                this.NotifyChangesOnRoute();
                // The handler is removed from the passed customer. When MoveStop calls this, the
                // AddStop that follows subscribes it again.
                customer.CustomerChanged -= Customer_CustomerChanged;
            }
            else
            {
                //this customer could be a child
                var stopsWithChildren = this.Stops.Where(s => s.isXdockStop).ToList();
                foreach(Stop stop in stopsWithChildren)
                {
                    Stop childStop = null;
                    foreach (var child in stop.XdocCustomers)
                    {
                        if (child.Customer.ID == customer.ID)
                        {
                            childStop = child;
                        }
                    }
                    if (childStop != null)
                    {
                        stop.XdocCustomers.Remove(childStop); //usunięcie customera ze stopa
                        if (stop.XdocCustomers.Count == 0)
                        {
                            this.Stops.Remove(stop); // jeżeli brakuje customerów w stopie - usuać go całego
                        }
                        customer.RouteMovement(false,this, true);
                        this.NotifyChangesOnRoute();
                    }
                }


            }

           
            
        }

        /// <summary>
        /// Removes a stop without RouteMovement or unsubscribing events. The cross-dock logic uses
        /// it when a stop becomes a child or when an emptied parent is dropped.
        /// </summary>
        public void RemoveStopBecauseIsOnXdock(Stop stop)
        {
            
            this.Stops.Remove(stop);
            this.NotifyChangesOnRoute();
        }

        

        #endregion

        #region Build nad active routes changes
        
        //Build - odpowiednio do stanowiska wymusi wyświetlenie odpowiednich klientów i okienek edycji
        public void BuildRoute()
        {
            this.isBuildRoute = true;
            // Each stop passes the flag on to its customer's BuildMovement.
            this.Stops.ForEach(s=>s.BuiltMovement(isBuilt:true));
            NotifyPropertyChanged("isBuildRoute");
            NotifyPropertyChanged("isBuildAndReported");
            NotifyPropertyChanged("isBuildNotReported");
        }

        //Active - odpowiednio do stanowiska wymusi wyświetlenie odpowiednich klientów i okienek edycji
        public void ActivateRoute()
        {
            this.isBuildRoute = false;
            this.Stops.ForEach(s => s.BuiltMovement(isBuilt: false));
            NotifyPropertyChanged("isBuildRoute");
            NotifyPropertyChanged("isBuildAndReported");
            NotifyPropertyChanged("isBuildNotReported");
        }

        #endregion
        #region Public methods 
        /// <summary>
        /// Sprawdza wartość logiczną, czy customer jest na trasie
        /// </summary>
        public bool HasCustomer(Customer customer, out Customer foundCustomer)
        {
            foundCustomer = null;
            // Candidates are the top-level stops with the same ID and isTeldarel, plus every
            // cross-dock child of any ID; the loop below filters the children by ID.
            List<Customer> customers= (from stop in this.Stops
                                       where stop.Customer.ID == customer.ID && stop.Customer.isTeldarel == customer.isTeldarel
                                       select stop.Customer   //pobierz wszytkich customerów o takim ID i Teldarel na trasie
                                       ).ToList();
            List<List<Stop>> stopsWithChildren = (from stop in this.Stops
                                      where stop.isXdockStop == true
                                        select stop.XdocCustomers
                                        ).ToList();

            foreach (var children in stopsWithChildren)
            {
                foreach (Stop child in children)
                {
                    customers.Add(child.Customer);
                }
            }

            if (customers.Count == 0)
            {
                return false;
            }
            // The first candidate with the same ID, isTeldarel and delivery count wins, provided
            // each of its deliveries has an equal one in the argument. Candidate deliveries {1,2}
            // match an argument holding {2,1} but not one holding {1,3}.
            foreach (var cus in customers)
            {
                bool foundEqualCustomer = true;
                if (cus.Deliveries.Count == customer.Deliveries.Count)
                {
                    if (customer.ID == cus.ID && customer.isTeldarel == cus.isTeldarel)
                    {
                        //sprawdza czy dostawy są takie same, gdyby nie były to nie jest ta sama pozycja
                        var comparer = new DeliveryEqualityComparer();
                        foreach (var del in cus.Deliveries)
                        {
                            if (customer.Deliveries.Where(d => comparer.Equals(d,del)).ToList().Count()==0)
                            {
                                foundEqualCustomer = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        foundEqualCustomer = false;
                    }
                }
                else
                {
                    foundEqualCustomer = false;
                }
                if (foundEqualCustomer )
                {
                    foundCustomer = cus;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Like HasCustomer without comparing deliveries. Top-level matches come first in the list,
        /// so they win over children with the same ID.
        /// </summary>
        public bool HasCustomerByID(Customer customer, out Customer foundCustomer)
        {
            foundCustomer = null;
            List<Customer> customers = (from stop in this.Stops
                                        where stop.Customer.ID == customer.ID && stop.Customer.isTeldarel == customer.isTeldarel
                                        select stop.Customer   //pobierz wszytkich customerów o takim ID i Teldarel na trasie
                                       ).ToList();
            List<List<Stop>> stopsWithChildren = (from stop in this.Stops
                                                  where stop.isXdockStop == true
                                                  select stop.XdocCustomers
                                                  ).ToList();

            foreach (var children in stopsWithChildren)
            {
                foreach (Stop child in children)
                {
                    customers.Add(child.Customer);
                }
            }
            if (customers.Count == 0)
            {
                return false;
            }
            foreach (var cus in customers)
            {
                if (cus.ID == customer.ID && cus.isTeldarel == customer.isTeldarel)
                {
                    foundCustomer = cus;
                    return true;
                }                
            }
            return false;
        }

        public void SetTSP(TSP selectedTSP)
        {

            this.SelectedTSP = selectedTSP;
            // Only customers of top-level stops get the new TSP; cross-dock children keep the one
            // set when they were added.
            this.Stops.ForEach(s => s.Customer.Prices.Tsp = selectedTSP);
            this.NotifyChangesOnRoute();

        }
        #endregion

        #region private methods
        //virtual eventHandlers

        protected virtual void OnStopsListHasChanged(EventArgs e)
        {
            // Subscribers are raised first, then every stop in the list is renumbered directly.
            // This reaches stops whose subscription is missing, for example after deserialization,
            // because the event field is not serialized.
            this.StopsListHasChanged?.Invoke(this, e);
            //odświerzanie właściwości
            foreach(Stop stop in Stops)
            {
                stop.UpdateSequence(this, e);
            }
        }

        


        //INotifyPropertyChanged implementation
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void NotifyPalOnCopyHasChanged()
        {
            // A copied customer's pallets are split across routes, so an edit on one route changes
            // the validation shown on the others. Every stop and every route total in the model is
            // refreshed for that reason.
            foreach(Route route in this.model.Routes)
            {
                ///Odświerzanie pozycji palowej:
                //każdy przystanek ma prezentować, że w rzeczywistości nie ma tyle samo
                foreach(Stop stop in route.Stops)
                {
                    stop.NotifyPALChanged();
                }
                //jednak też na samej trasie trzeba odświerzyć Palety
                route.NotifyChangesOnRoute();
             }
        }
        #endregion
    }

    [Serializable]
    public class SAP
    {
        public Int64 DeliveryNumber { get; }
        public string ShippingPoint { get; }
        public decimal NetWeight { get; }
        public DateTime DeliveryDate { get; }


        public SAP(DaneSAP recordSAP)
        {
            // Each source value is cast to its property type while being copied.
            this.DeliveryNumber = (Int64)recordSAP.Delivery;
            this.ShippingPoint = recordSAP.ShippingPoint;
            this.NetWeight = (decimal)recordSAP.NetWeight;
            this.DeliveryDate = (DateTime)recordSAP.DeliveryDate;
        }
    }
    
}
