/*
 * Works out delivery prices for one customer: a per-kilometre carrier price and two cross-dock
 * prices looked up in a fresh-goods price table. Each price is cached in a nullable field and
 * computed on first read. It is recomputed when the carrier is set or the customer raises
 * CustomerChanged, with a PropertyChanged notice each time. The price tables are read from the
 * local database once and shared by every instance.
 */
using DistributionPlanningAssistant.DWH;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace DistributionPlanningAssistant.Model.Session
{
    /// <summary>
    /// This class should hold all prices for logistic services for particular day
    /// Also this should recognize what we could use at the moment.
    /// </summary>
    [Serializable]
    public class Prices : INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so the first constructor call loads it and every later instance reuses it.
        /// </summary>
        [NonSerialized]
        private static List<CennikFresh> _cennikFresh;
        [NonSerialized]
        private static List<CennikKM> _cennikKM;

        private TSP _Tsp;
        private Customer _customer;

        /// <summary>
        /// Null means not yet computed; the getters fill them on first read.
        /// </summary>
        private decimal? _PriceKM;
        private decimal? _PriceXDockLocal;
        private decimal? _PriceXDockGlobal;

        public TSP Tsp { get => _Tsp;
            set 
            { _Tsp = value;
              // Only the per-kilometre price depends on the carrier, so only it is refreshed here.
              _PriceKM = GetPriceKM();
              NotifyPropertyChanged(nameof(PriceKM));
            } 
        }
        public decimal PriceKM
        {
            get {
                if (_PriceKM == null)
                {
                    _PriceKM = GetPriceKM();
                    NotifyPropertyChanged(nameof(PriceKM));
                }

                return (decimal)_PriceKM; }      
        }

        public decimal PriceXDockLocal
        {
            get 
            {
                if (_PriceXDockLocal == null)
                {
                    _PriceXDockLocal = GetPriceLocal();
                    NotifyPropertyChanged(nameof(PriceXDockLocal));
                }

                return (decimal)_PriceXDockLocal; 
            }
        }

        public decimal PriceXDockGlobal
        {
            get 
            {
                if (_PriceXDockGlobal == null)
                {
                    _PriceXDockGlobal = GetPriceGlobal();
                    NotifyPropertyChanged(nameof(PriceXDockGlobal));
                }

                return (decimal)_PriceXDockGlobal; 
            }
        }

        #region Constructors

        /// <summary>
        /// Loads the price lists once and subscribes to changes of the customer.
        /// </summary>
        /// <param name="customer"></param>
        public Prices(Customer customer)
        {
            // Checked before opening the database, so later instances never open a connection.
            if(_cennikFresh == null || _cennikKM == null)
            {
                using (DistributionPlanningAssistant.DWH.LocalDB dwh = new DistributionPlanningAssistant.DWH.LocalDB())
                {
                    if(_cennikFresh == null)
                    {
                        _cennikFresh = dwh.CennikFreshes.ToList();
                    }

                    if(_cennikKM == null)
                    {
                        _cennikKM = dwh.CennikKMs.ToList();
                    }
                }
            }
            _customer = customer;

            // Customer changes can move its pallet count or distances, and all three prices depend
            // on these.
            _customer.CustomerChanged += _customer_DeliveryChanged;
        }

        #endregion

        private void _customer_DeliveryChanged(object sender, EventArgs e)
        {
            _PriceKM = GetPriceKM();
            _PriceXDockLocal = GetPriceLocal();
            _PriceXDockGlobal = GetPriceGlobal();
            NotifyPropertyChanged(nameof(PriceKM));
            NotifyPropertyChanged(nameof(PriceXDockLocal));
            NotifyPropertyChanged(nameof(PriceXDockGlobal));
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        #region ErrorHandling
        /// <summary>
        /// Turns the matching price-list rows into one unit price. No row logs an error and yields
        /// 1. Several rows log an error and use the first. A missing or zero price also yields 1,
        /// so callers that multiply by it never get zero from the table.
        /// </summary>
        private decimal ErrorHandlers(List<decimal?> priceList, string przewoznik)
        {
            if (priceList.Count == 0)
            {
                Errors Blad = new Errors(_customer, "Brak ceny w cenniku dla " + przewoznik);
                Blad.SaveRecord();
                return decimal.One;
            }

            if (priceList.Count > 1)
            {
                Errors Blad = new Errors(_customer, "Wiele cen w cenniku " + przewoznik);
                Blad.SaveRecord();
            }

            decimal price = priceList.First().GetValueOrDefault(); //brak ceny w wierszu cennika jak cena zerowa
            if(price == decimal.Zero)
            {
                return decimal.One;
            }
            return price;
        }

        #endregion

        /// <summary>
        /// Carrier rate times distance to the DC, e.g. 2.5 × 40 = 100. With no carrier the result
        /// is 0, and that 0 stays cached until Tsp is set or the customer changes.
        /// </summary>
        private decimal GetPriceKM()
        {
            if (Tsp != null)
            {
                return Tsp.PriceValue * _customer.Distance.DistanceDC;
            }
            else
            {
                return decimal.Zero;
            }
        }

        /// <summary>
        /// Pallets match inclusively at both ends, and distance must be above DistFrom and at most
        /// DistTo. For PAL 3 and distance 120, a row for 1–5 pallets and 100–150 km priced 80 gives
        /// 80 × 3 = 240. A distance of 100 would skip that row. A null on either side of a lifted
        /// comparison also drops the row.
        /// </summary>
        private decimal GetPriceLocal()
        {
            List<decimal?> listOfPrices = _cennikFresh
                .Where(c => _customer.PAL >= c.PalFrom && _customer.PAL <= c.PalTo)
                .Where(c => _customer.Distance.DistanceXDockLocal > (decimal?)c.DistFrom && _customer.Distance.DistanceXDockLocal <= (decimal?)c.DistTo).Select(c=>c.Price)
                .ToList();

            return ErrorHandlers(listOfPrices, "Drobnicy") * _customer.PAL;
        }

        /// <summary>
        /// Same lookup against the global cross-dock distance, and the error text uses the same
        /// carrier label.
        /// </summary>
        private decimal GetPriceGlobal()
        {
            List<decimal?> listOfPrices = _cennikFresh.Where(c => _customer.PAL >= c.PalFrom && _customer.PAL <= c.PalTo)
                .Where(c => _customer.Distance.DistanceXDockGlobal > (decimal?)c.DistFrom && _customer.Distance.DistanceXDockGlobal <= (decimal?)c.DistTo).Select(c => c.Price)
                .ToList();

            return ErrorHandlers(listOfPrices, "Drobnicy") * _customer.PAL;
        }


        [NotifyPropertyChangedInvocator]
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
