/*
 * Lazily computes and caches a customer's distance from its warehouse, local cross-dock and global
 * cross-dock. Each lookup filters a distance matrix that is loaded once from LocalDB into a static
 * list shared by all instances. Each lookup filters on departure and destination ID, then goes
 * through errorHandlings, which logs anomalies as Errors records and never returns 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DistributionPlanningAssistant.DWH;

namespace DistributionPlanningAssistant.Model.Session
{
    [Serializable]
    public class Distance
    {
        /// <summary>
        /// Filled by the first constructor call and never reloaded, so a later sync of
        /// DistanceMatrix is not seen by instances created afterwards in the same process.
        /// </summary>
        [NonSerialized]
        private static List<DistanceMatrix> _matrix;
        private Customer _customer;
        private decimal? _distanceDC;
        private decimal? _distanceXDockLocal;
        private decimal? _distanceXDockGlobal;
        /// <summary>
        /// The first read computes and stores the value, so the matrix search and any error record
        /// happen once per instance. Later reads return the cached number.
        /// </summary>
        public decimal DistanceDC
        {
            get
            {
                if (!_distanceDC.HasValue)
                {
                    _distanceDC = CalculateDistance();
                }
                return _distanceDC.Value;
            }
        }
        public decimal DistanceXDockLocal
        {
            get
            {
                if (!_distanceXDockLocal.HasValue)
                {
                    _distanceXDockLocal = CalculateDistanceXDockLocal();
                }
                return _distanceXDockLocal.Value;
            }
        }
        public decimal DistanceXDockGlobal
        {
            get
            {
                if (!_distanceXDockGlobal.HasValue)
                {
                    _distanceXDockGlobal = CalculateDistanceXDockGlobal();
                }
                return _distanceXDockGlobal.Value;
            }
        }
        public Distance(Customer customer)
        {
            if (_matrix == null)
            {
                using (LocalDB db = new LocalDB())
                {
                    _matrix = db.DistanceMatrices.ToList();
                }
            }
            this._customer = customer;
        }
        /// <summary>
        /// Picks the distance from the filtered rows. No rows logs an error and returns 1; several
        /// rows logs an error and uses the first; a stored distance of 0 also becomes 1. For
        /// example, two matching rows with 12.5 and 13 record one error and return 12.5.
        /// </summary>
        private decimal errorHandlings(List<DistanceMatrix> limitedMatrix)
        {
            if(limitedMatrix.Count == 0)
            {
                Errors err = new Errors(_customer, "Brak danych w macierzy odległośći");
                err.SaveRecord();
                return 1;
            }
            if(limitedMatrix.Count > 1)
            {
                Errors err = new Errors(_customer, "Wiele rekordów w macierzy odległości");
                err.SaveRecord();
            }
            decimal result = limitedMatrix.First().Distance.Value;
            if(result == 0)
            {
                return 1;
            }
            return result;
        }
        /// <summary>
        /// Public and uncached, so calling it directly repeats the search and may write the same
        /// error record again. The DistanceDC property caches this result.
        /// </summary>
        public decimal CalculateDistance()
        {
            List<DistanceMatrix> limitedMatrix = _matrix.Where(m => m.DepartureSapID == _customer.WarehouseID && m.DestinationSapID == _customer.ID).ToList();
            return errorHandlings(limitedMatrix);
        }
        private decimal CalculateDistanceXDockLocal()
        {
            List<DistanceMatrix> limitedMatrix = _matrix.Where(m => m.DepartureSapID == _customer.LocalXDockID && m.DestinationSapID == _customer.ID).ToList();
            return errorHandlings(limitedMatrix);
        }
        private decimal CalculateDistanceXDockGlobal()
        {
            List<DistanceMatrix> limitedMatrix = _matrix.Where(m => m.DepartureSapID == _customer.GlobalXDockID && m.DestinationSapID == _customer.ID).ToList();
            return errorHandlings(limitedMatrix);
        }
    }
}
