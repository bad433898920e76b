/*
 * Holds one carrier entry with its identifier, warehouse and per-distance rate, which Prices uses
 * to compute the kilometre price. Only PriceValue raises PropertyChanged.
 */
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using DistributionPlanningAssistant.DWH;

namespace DistributionPlanningAssistant.Model.Session
{
    [Serializable]
    public class TSP : INotifyPropertyChanged
    {
        private decimal _priceValue;
        public string Name { get; set; }
        public long TSPID { get; set; }
        public string Warehouse { get; set; }
        public decimal PriceValue
        {
            get { return _priceValue; }
            set
            {
                _priceValue = value;
                NotifyPropertyChanged(nameof(PriceValue));
            }
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Built from the same two fields that Equals compares, so equal carriers hash alike. For
        /// example, ID 12 and warehouse W1 hash the string 12W1.
        /// </summary>
        public override int GetHashCode()
        {
            return (this.TSPID.ToString() + this.Warehouse).GetHashCode();
        }

        /// <summary>
        /// Two carriers are equal when both TSPID and Warehouse match, whatever their name or
        /// price.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }

            if (this == null || obj == null)
            {
                return false;
            }

            // For any object that is not a TSP, as yields null and the result is false.
            TSP other = obj as TSP;

            if (other != null)
            {
                if (this.TSPID == other.TSPID && this.Warehouse == other.Warehouse)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
