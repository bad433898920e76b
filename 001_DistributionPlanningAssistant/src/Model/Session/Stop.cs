/*
 * Binds one customer to a route and exposes its pallets, position and prices. A stop can also act
 * as a local cross-dock parent that holds child stops in XdocCustomers. Setting
 * IsGoingThroughtXDockLocal to true moves the stop under a parent with the customer's
 * LocalXDockID, creating that parent at the front of the route if needed, and takes it off the
 * route's list. Setting it to false takes it back from the parent and puts it second on the route.
 * Sequence follows the route's StopsListHasChanged event, and the cross-dock master data is loaded
 * once into a static list.
 */
using DistributionPlanningAssistant.DWH;
using DistributionPlanningAssistant.Model.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace DistributionPlanningAssistant.Model.Session
{
    [Serializable]
    public class Stop : INotifyPropertyChanged, IDeserializationCallback
    {
        [field: NonSerializedAttribute()] //to nie jest chciane, aby się eventy serializowały
        public event PropertyChangedEventHandler PropertyChanged;

        #region local static items
        /// <summary>
        /// Shared by every Stop and loaded from LocalDB only while it is null, by the constructor
        /// or by OnDeserialization; it is not refreshed after that.
        /// </summary>
        public static List<GeneralMD> XdockRecordsMasterData { get; private set; }
        //ID stopa xDock dla klientów bez przypisanego Lokalnego Fresha
        private const string UnknownXDockID = "Nieznany";
        #endregion
        #region public readonly props
        public Route Route { get; private set; }
        public Customer Customer { get; }
        public int PAL

        {
            
            get
            {
                
                
                // A copied customer shows only the share kept for this route's ID; other customers
                // show their whole PAL.
                if (this.Customer.HasCopy)
                {
                    return this.Customer.GetPalForRouteWhenCopy(this.Route.ID);
                }
                else
                {
                    return this.Customer.PAL;
                }
            }
            // Only a copied customer stores the value, under this route's ID. For other customers
            // the value is dropped, but every route is still refreshed.
            set
            {
                
                int palFromUser =0 ;
                if (this.Customer.HasCopy)
                {
                    if (int.TryParse(value.ToString(), out palFromUser))
                    { 
                        this.Customer.EditPALWhenCopy(this.Route.ID, palFromUser);
                    }
                }
                this.Route.NotifyPalOnCopyHasChanged();
            }
        }

        public bool PALValidation
        {
            get
            {
                // Checks that the copies add up to the customer's total: 10 split as 6 + 4 passes,
                // while 6 + 3 does not.
                return this.Customer.PAL == this.Customer.SumPALWhenCopy;
            }
        }

        public Int32 Sequence { get; private set; }
        public string Annotation { get; set; }
        private bool _IsGoingThroughtXDockLocal;
        public bool IsGoingThroughtXDockLocal
        {
            get { return this._IsGoingThroughtXDockLocal; }
            // The setter moves the stop on every assignment, even when the value does not change;
            // this includes the false set by the constructor.
            set {
                this._IsGoingThroughtXDockLocal = value;
                if (this._IsGoingThroughtXDockLocal)
                {
                    this.MoveToLocalXDock();
                }
                else
                {
                    this.RemoveFromLocalXDock();
                }
                this.NotifyPropertyChanged();
            }
        }
        public bool IsXdockLocalOrCentral
        {
            get
            {
                return this.IsGoingThroughtXDockLocal || this.Route.IsXDockCentral;
            }
        }
        
        /// <summary>
        /// Copied from the route's unload date once, at construction, and not updated when that
        /// date changes later.
        /// </summary>
        public DateTime DeliveryDateWhenFromXdock { get; set; }
        #endregion
        #region XDock logical

        /// <summary>
        /// A stop with at least one child is a cross-dock parent. Its children are taken out of
        /// Route.Stops and counted through the sums below.
        /// </summary>
        public List<Stop> XdocCustomers { get;private set; }
        public bool isXdockStop
        {
            get
            {
                if (XdocCustomers != null && XdocCustomers.Count > 0) { return true; }
                return false;
            }
        }
        public Int32 XdocPalSum
        {
            get
            {
                // Uses each child's PAL, so copied children count only their share for the route.
                return XdocCustomers.Sum(s => s.PAL);
            }
        }
        public decimal XdocWeightSum
        {
            get
            {
                return XdocCustomers.Sum(s => s.Customer.Weight);
            }
        }
        public decimal XdocCostSum
        {
            get
            {
                return XdocCustomers.Sum(s => s.Customer.Prices.PriceXDockLocal);
            }
        }
        public decimal XDockGlobalSum
        {
            get
            {
                return this.Customer.Prices.PriceXDockGlobal;
            }
        }
        private GeneralMD _SelectedXDock;
        public GeneralMD SelectedXDock
        {
            get
            {
                // Looked up lazily by the customer's LocalXDockRecord.ShipToID. SingleOrDefault
                // throws if two master records share that ID. With no match, an empty GeneralMD is
                // cached, so records added later are not picked up.
                if (_SelectedXDock == null)
                {
                    // trzeba pamietać: PAL i WEIGHT nie są ustawione jak by ktoś chciał z tego korzystać,
                    //ale do pokazania Nazwy sklepu nie przeszkadza
                                        GeneralMD gmd = XdockRecordsMasterData.Where(x => x.ShipToID == this.Customer.LocalXDockRecord.ShipToID).SingleOrDefault();
                    if (gmd != null)
                    {
                        _SelectedXDock = gmd;
                    }
                    else
                    {
                        _SelectedXDock = new GeneralMD();
                    }
                }
                return _SelectedXDock;
            }
            set
            {

                _SelectedXDock = value;
                // Written back to the customer so its LocalXDockRecord follows the choice.
                this.Customer.LocalXDockRecord = _SelectedXDock;
                NotifyPropertyChanged();
            }
        }
        #endregion
        #region constructor
        public Stop(Route Route, Customer customer)
        {
            this.Route = Route;
            //załącz event sekwencji na podstawie kolekcji
            this.Route.StopsListHasChanged += UpdateSequence;
            
            ///Reference do customera
            this.Customer = customer;

            ///Domyślnie klienci nie przechodzę przez X-Dock Local
            IsGoingThroughtXDockLocal = false;

            this.XdocCustomers = new List<Stop>();

            ///Domyślnie: Wszyscy klienci mają datę dostawy taką samą jak data rozładunku na trasie głównej
            ///W zależności od tego czy będę jeździli od klienta do klienta od XDock - google
            this.DeliveryDateWhenFromXdock = Route.UnloadDate;

            ///Jednorazowe wczytanie danych podstawowych X-Docków
            if (XdockRecordsMasterData == null)
            {
                using (LocalDB db = new LocalDB())
                {
                    XdockRecordsMasterData = db.GeneralMDs
                        .Where(m => m.IsXdock == true)
                        .ToList();
                }
            }

           


        }
        #endregion

        #region Sequence events

        public void UpdateSequence(object sender, EventArgs e)
        {
            // Position is 1-based; a stop no longer in the route's list gets 0 because IndexOf
            // returns -1.
            this.Sequence = this.Route.Stops.IndexOf(this) +1 ;
            this.NotifyPropertyChanged("Sequence");
        }
        #endregion

        #region Build and Active Route events
        /// <summary>
        /// Metoda, która wymusza na Customerze wyciągnięcie informacji o wybudowanym/przenowanym customerze
        /// </summary>
        /// <param name="isBuilt"></param>
        public void BuiltMovement(bool isBuilt)
        {
            Customer.BuildMovement(isBuilt);
            
        }
        #endregion

        #region Public Methods X Dock Region
        public void RemoveStopFromLocalXDock(Stop stop)
        {
            // Removes by reference, so only this exact Stop object is taken out.
            this.XdocCustomers.Remove(stop);
            this.NotifyPropertyChanged("XdocCustomers");
        }
        #endregion

        #region Methods internal changes to X Dock Category
        private void RemoveFromLocalXDock()
        {
            //wyszukanie stopa z informacją o customerze uzupełnionej informacja o xdocu (bez xDocka - stop domyślny)
            Stop XDockStop = this.Route.Stops.Where(s => s.Customer.ID == (this.Customer.LocalXDockID ?? UnknownXDockID)).FirstOrDefault();
            if (XDockStop != null)
            {
                if (XDockStop.XdocCustomers.Exists(s => s.Customer.ID == this.Customer.ID))
                {
                    //Usunięcie customera jako 'dziecka' dla stopa xdock
                    XDockStop.RemoveStopFromLocalXDock(this);
                    ///sprawdza czy 'dziecko' było jedyne i usuwa w razie potrzeby
                    if (XDockStop.XdocCustomers.Count == 0)
                    {
                        // An emptied parent is dropped without RouteMovement, because it only
                        // exists to carry its children.
                        this.Route.RemoveStopBecauseIsOnXdock(XDockStop);
                    }
                    //dostawienie customera na drugą pozycję trasy
                    this.Route.AddStop(this, 1);
                }

            }
        }
        private void MoveToLocalXDock()
        {
            string xDockID = this.Customer.LocalXDockID;
            // Each move of a customer without a local cross-dock writes its own Errors record.
            if (xDockID == null)
            {
                //Jeżeli xDock = null, ustawia się na wartości domyślne
                xDockID = UnknownXDockID;
                Errors er = new Errors(this.Customer, "Brak przypisanego Lokalnego Fresha");
                er.SaveRecord();
            }
          

            ///if parent is there add child else if needed add parent and add child
            Stop XDockStop = this.Route.Stops.Where(s => s.Customer.ID == xDockID).FirstOrDefault();
            if (XDockStop == null)
            {
                //stworzenie parenta
                //wartościami domyślnymi - nawet jak nie powinny być
                string warehouse = this.Customer.WarehouseID;
                // The parent takes the child's warehouse, isTeldarel false and the route's plan
                // date. Adding it at position 0 puts it at the head of the route.
                Customer newCus = new Customer(xDockID, warehouse, isTeldarel: false, planForDate: this.Route.PlanForDate);
                Stop parentStop = new Stop(this.Route, newCus);
                parentStop.XdocCustomers.Add(this);

                this.Route.AddStop(parentStop, 0);
            }
            else
            {
                //dodanie customera jako child'a do 'istniejącego' parenta
                XDockStop.XdocCustomers.Add(this);

            }
            // The stop leaves the top-level list but stays reachable as a child, and the route
            // totals are raised again.
            this.Route.RemoveStopBecauseIsOnXdock(this);


          

        }

        #endregion
        #region public Methods
        //Zmienia odnośnik do rodzica, odłączając eventy efektywnie - wykorzystywane, aby SAP działał przy XTakeOver
        public void ChangeRouteRef(Route targetRoute)
        {
            // The subscription is moved together with the reference, so only the new route
            // renumbers this stop.
            this.Route.StopsListHasChanged -= UpdateSequence;
            this.Route = targetRoute;
            this.Route.StopsListHasChanged += UpdateSequence;
        }

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void NotifyRouteIsXdockChange()
        {
            // The route's central cross-dock flag feeds IsXdockLocalOrCentral, so that binding is
            // refreshed here.
            NotifyPropertyChanged("IsXdockLocalOrCentral");
        }

        public void UnsubscribeFromUpdateSequence()
        {
            this.Route.StopsListHasChanged -= UpdateSequence;
        }

        public void NotifyPALChanged()
        {
            // Lets NotifyPalOnCopyHasChanged refresh the copy check shown on this stop.
            this.NotifyPropertyChanged("PALValidation");
        }

        #endregion

        #region deserialization methods

        public void OnDeserialization(object sender)
        {
            
            // Static fields are not serialized, so the master data is loaded again if this is the
            // first use in the process.
            if (XdockRecordsMasterData == null)
            {
                using (LocalDB db = new LocalDB())
                {
                    XdockRecordsMasterData = db.GeneralMDs
                        .Where(m => m.IsXdock == true)
                        .ToList();
                }
            }
            if (this._SelectedXDock != null)
            { 
            // The saved cross-dock is swapped for the current master record with the same
            // ShipToID, if there is one. Assigning through SelectedXDock also writes it to the
            // customer's LocalXDockRecord.
            GeneralMD gmd = XdockRecordsMasterData.Where(x => x.ShipToID == _SelectedXDock.ShipToID).SingleOrDefault();
                //xDock, którego nie ma już w danych podstawowych, zostaje taki, jak go zapisano
                SelectedXDock = gmd ?? _SelectedXDock;
            }
        }


        #endregion
    }
}
