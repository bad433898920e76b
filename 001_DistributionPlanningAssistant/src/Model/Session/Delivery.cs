using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Linq;
using DistributionPlanningAssistant.DWH;

namespace DistributionPlanningAssistant.Model.Session
{
    [Serializable]
    public class Delivery : INotifyPropertyChanged
    {
        #region Properties
        
        private DateTime _PlanForDay;

        /// <summary>
        /// Subscribers are not serialized with the delivery. After deserialization the handlers are
        /// null, which is why they are invoked with ?.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Is used to notify main Session class regarding the change in delivery, so that this delivery would be
        /// removed from current selection of deliveries presented to the user and processed.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler DeliveryChanged;


        /// <summary>
        /// Which day was delivery planned for? It should not change like every millisecond, right?
        /// </summary>
        public DateTime PlanForDay { get => _PlanForDay; }

        /// <summary>
        /// Object used to store information about changes done to this delivery, so they could be represented to
        /// user (this is a bit complicated right?)
        /// </summary>
        public DeliveryChanger Changer {get;}

        /// <summary>
        /// Customer information (no, I don't sell his Address or TelphoneNumber)
        /// </summary>
        public Customer Customer { get; private set; }
        
        private SAP _Sap;

        /// <summary>
        /// Does this delivery have SAP info? Or did he just ask to be removed stop wasting my time!
        /// </summary>
        public bool HasSAP { get
            {
                if (_Sap != null)
                {
                    return true;
                }
                return false;
            } }

        private HIP _Hip;

        /// <summary>
        /// Does this delivery have HIP?
        /// </summary>
        public bool HasHIP { get {
                if (_Hip != null)
                {
                    return true;
                }
                return false;
            } }

        /// <summary>
        /// Is customer ordering for today?
        /// </summary>
        public bool OnSchedule { get
            {
                // The weekday comes from the requested delivery date, not from the current day.
                return this.Customer.IsOrderScheduled(this.RequestDeliveryDate.DayOfWeek);
            } }

        /// <summary>
        /// Is this Delivery merged?
        /// </summary>
        public bool IsMerged { get
            {
                // A delivery counts as merged only when it points to a different delivery. A
                // MergingID of 0, or one equal to its own DeliveryID, does not count as merged.
                if (this.HasHIP && _Hip.MergingID != 0L && _Hip.DeliveryID != _Hip.MergingID)
                {
                    return true;
                }
                return false;
            } }


        /// <summary>
        /// Returns delivery number from HIP or from SAP and if not any does not return any delivery number (returns 0)
        /// uses main Info system
        /// </summary>
        public long DeliveryID{ get
            {
                // HIP takes precedence over SAP here, as it does for weight and date. Without
                // either source the ID is 0.
                if (HasHIP)
                {
                    return _Hip.DeliveryID;
                }
                else if (HasSAP)
                {
                    return _Sap.DeliveryNumber;
                }
                else return 0L;
            }}

        /// <summary>
        /// Returns picking status from main info system.
        /// </summary>
        public byte PickingStatus
        {
            get
            {
                if (HasHIP)
                {
                    return _Hip.Status;
                }
                // Without HIP data the picking status is 0, even when SAP data exists.
                return 0;
            }
        }

        /// <summary>
        /// Returns Number of Pallets from HIP baby or from SAP and if none of those then number of pallets comes from schedule
        /// as average
        /// </summary>
        public int PAL { get
            {
                if (HasHIP)
                {
                    if (this.IsMerged) 
                    {
                        return this._Hip.PalMD;
                    }
                    
                    //PIK closed to prepare invoice answer
                    if(_Hip.Status == (byte)3)
                    {
                        return this._Hip.Pal;
                    }
                    
                    return this._Hip.PalMD;
                    
                }
                else if (HasSAP)
                {
                    // The pallet estimate is net weight divided by the schedule's average pallet
                    // weight, rounded up. For example, 1000 / 400 = 2.5 gives 3.
                    decimal avgWeight = this.Customer.OrderSchedule.PalletAverageWeight;
                    if (avgWeight != decimal.Zero)
                    {
                        return (int)Math.Ceiling(this._Sap.NetWeight / avgWeight);
                    }
                    // A zero average would make the division throw, so a fixed divisor is used
                    // instead.
                    avgWeight = 381.74M;
                    return (int)Math.Ceiling(this._Sap.NetWeight / avgWeight);
                   
                    
                }
                else
                {
                    // The schedule average can be fractional, so it is rounded up to whole
                    // pallets.
                    decimal OrderInPallets = this.Customer.GetAverageOrderSizeInPallets(this.RequestDeliveryDate.DayOfWeek);
                    return (int)Math.Ceiling(OrderInPallets);
                }
            } }

        /// <summary>
        /// Returns weight of Delivery from HIP or from SAP or if neither has the value returns weight from average
        /// based on the schedule.
        /// </summary>
        public decimal Weight { get
            {
                if (HasHIP)
                {
                    return _Hip.Weight;
                }
                else if (HasSAP)
                {
                    return _Sap.NetWeight;
                }
                else return this.Customer.GetAverageOrderSizeInWeight(this.RequestDeliveryDate.DayOfWeek);
            }}

        /// <summary>
        /// Returns day deliver was asked to be delivered at, from main
        /// information system.
        /// </summary>
        public DateTime RequestDeliveryDate
        {
            get
            {
                if (HasHIP)
                {
                    return this._Hip.RDD;
                }
                else if (HasSAP)
                {
                    return _Sap.DeliveryDate;
                }
                else return this.PlanForDay;
            }
        }

        /// <summary>
        /// If delivery was cancelled this value will be set to true.
        /// Used to mask deleted deliveries from the counter etc.
        /// </summary>
        public bool Cancelled { get; private set; }

        /// <summary>
        /// Returns delivery status based on info from main
        /// Info system
        /// </summary>
        public DeliveryStatus Status { get
            {
                // The order of checks sets precedence: cancelled beats merged, and merged beats
                // any HIP or SAP status.
                if (Cancelled)
                {
                    return DeliveryStatuses.Deleted;
                }
                else if (IsMerged)
                {
                    return DeliveryStatuses.Merged;
                }
                else if (!HasSAP && !HasHIP)
                {
                    return DeliveryStatuses.OnSchedule;
                }
                else  if (HasSAP && !HasHIP)
                {
                    return DeliveryStatuses.Ordered;
                }
                else if(HasHIP)
                {
                    if (_Hip.Status == 1 || _Hip.Status == 2)
                    {
                        return DeliveryStatuses.Picking;
                    }
                }

                // This is reached only with HIP data whose status is neither 1 nor 2. Any status
                // other than 1, 2 or 3 yields Unknown.
                if (HasHIP && _Hip.Status == 3)
                {
                    return DeliveryStatuses.Ready;
                }

                return DeliveryStatuses.Unknown;
            } }

        public string TypZamowienia
        {
            get
            {
                if (HasHIP)
                {
                   return _Hip.OrderType;
                }
                   // Without HIP data a fixed text is returned instead of an order type.
                   return "Nieznany";
            }
        }

        /// <summary>
        /// Returns Customer order number from SAP and from HIP
        /// </summary>
        public string NumerZamowieniaKlienta
        {
            get
            {
                if (HasHIP)
                {
                    return _Hip.CustomerOrderID;
                }
                else
                {
                    // SAP data does not supply this value, so an empty string is returned whenever
                    // HIP is absent.
                    return string.Empty;
                }
            }
        }

        #endregion //Properties

        #region Constructors
        /// <summary>
        /// Basic constructor will be changed in next versions. It will be build
        /// based on information that come from HIP as this will be the most complete information system
        /// from our perspective. (2020)
        /// </summary>
        /// <param name="ScheduledCustomer"></param>
        /// <param name="PlanForDay">Date that delivery was planned for</param>
        public Delivery(Customer ScheduledCustomer, DateTime PlanForDay)
        {
            this._PlanForDay = PlanForDay;
            // The changer receives this instance and is created before Customer is set.
            this.Changer = new DeliveryChanger(this);
            this.Customer = ScheduledCustomer;
        }


        /// <summary>
        /// Constructor helper function used to initialize delivery with SAP data.
        /// </summary>
        /// <param name="customer">Customer that is supposed to have this delivery. Normally it should be passed from
        /// providers class</param>
        /// <param name="Sap">SAP database row object</param>
        /// <param name="PlanForDay">Date that delivery was planned for</param>
        public Delivery(Customer customer, DaneSAP Sap, DateTime PlanForDay) : this(customer, PlanForDay)
        {
            // The chained constructor has already set the plan day, changer and customer.
            this._Sap = new SAP(Sap);
        }

        /// <summary>
        /// Constructor initializing Delivery with HIP data.
        /// </summary>
        /// <param name="customer">Customer that is supposed to have this delivery. Normally it should be passed from
        /// providers class</param>
        /// <param name="Hip">HIP database row object</param>
        /// <param name="PlanForDay">Date that delivery was planned for</param>
        public Delivery(Customer customer, DaneHIP Hip, DateTime PlanForDay) : this(customer, PlanForDay)
        {
            
            this._Hip = new HIP(Hip);
        }

        #endregion //Constructors

        #region Add Handling

        /// <summary>
        /// Adds HIP to this delivery, checks if it fit to this order.
        /// </summary>
        /// <param name="Hip"></param>
        public void AddHip(DaneHIP Hip)
        {
            // The new HIP is attached only if its OrderID matches the current DeliveryID;
            // otherwise it is silently ignored. With neither source present, DeliveryID is 0, so
            // only an OrderID of 0 matches.
            if (Hip.OrderID == this.DeliveryID)
            {
                this._Hip = new HIP(Hip);
            }
        }

        /// <summary>
        /// Adds SAP to this delivery.
        /// </summary>
        /// <param name="Sap"></param>
        public void AddSap(DaneSAP Sap)
        {
            // Unlike AddHip, this overwrites any existing SAP data without an ID check.
            this._Sap = new SAP(Sap);
        }

        /// <summary>
        /// Updates delivery's information when user wants to refresh it.
        /// </summary>
        /// <param name="newDelivery"></param>
        public void UpdateDelivery(Delivery newDelivery)
        {
            // The snapshot copies only the HIP and SAP references, and it must be taken before
            // they are overwritten below. It uses the current request date as its plan day, so its
            // PlanForDay can differ from this delivery's.
            Delivery oldVersion = new Delivery(Customer, this.RequestDeliveryDate);
            oldVersion._Hip = this._Hip;
            oldVersion._Sap = this._Sap;

            // Both sources are replaced outright, so a source missing from newDelivery becomes
            // null here as well.
            this._Hip = newDelivery._Hip;
            this._Sap = newDelivery._Sap;

            // Changer gets the old snapshot after this object already holds the new data.
            // Cancelled is not touched by the refresh.
            this.Changer.UpdateDeliveryInfo( oldVersion);
            NotifyDeliveryChanged();
            // Almost every property is derived from the HIP or SAP data, so a change is raised for
            // every public property rather than for a chosen few.
            foreach (System.Reflection.PropertyInfo p in this.GetType().GetProperties())
            {
                NotifyPropertyChanged(p.Name);
            }
        }

        /// <summary>
        /// Cancels a delivery, if check regarding last deliveries sends him to todays list and
        /// he asks to be deleted he can be deleted. He should be checked against last updates anyway
        /// </summary>
        public void CancelDelivery()
        {
            // A delivery known only from the schedule cannot be cancelled; the call does nothing
            // for it.
            if(HasHIP == true || HasSAP == true)
            {
                this.Cancelled = true;
                NotifyDeliveryChanged();
                foreach (System.Reflection.PropertyInfo p in this.GetType().GetProperties())
                {
                    NotifyPropertyChanged(p.Name);
                }
            }
        }

        public void ChangeCustomerReference(Customer customer)
        {
            // The customer may be swapped only for one with the same, non-empty ID; anything else
            // throws.
            if(this.Customer.ID == customer.ID && !string.IsNullOrEmpty(customer.ID))
            {
                this.Customer = customer;
            }
            else
            {
                throw new Exception("Cos ne funguje, klient powinien miec to samo ID i ID nie powinno być empty string");
            }    
        }

        #endregion //Add Handling

        protected virtual void NotifyDeliveryChanged()
        {
            this.DeliveryChanged?.Invoke(this, EventArgs.Empty);
        }

        [NotifyPropertyChangedInvocator]
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
