/*
 * Records what changed in a delivery between two refreshes, so the differences can be shown to the
 * user. Each Delivery creates one of these for itself and keeps it as its Changer.
 * Delivery.UpdateDelivery copies the old HIP and SAP data into a temporary delivery, swaps the new
 * data into the live one, and then calls UpdateDeliveryInfo with that copy. UpdateDeliveryInfo
 * compares the copy against the live delivery held here.
 */
using DistributionPlanningAssistant.DWH;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DistributionPlanningAssistant.Model.Session
{
    /// <summary>
    /// Class containing information on what changed
    /// after comparing old and new version of delivery. 
    /// </summary>
    [Serializable]
    public class DeliveryChanger : INotifyPropertyChanged
    {
        #region basic for comparison
        /// <summary>
        /// The live delivery. Its properties are read at comparison time, so they already show the
        /// new HIP and SAP data.
        /// </summary>
        private Delivery CurrentDelivery { get; set; }
        #endregion

        /// <summary>
        /// Has SAP been added?
        /// </summary>
        public bool WasSAPAdded { get; private set; }

        /// <summary>
        /// Has HIP been added?
        /// </summary>
        public bool WasHIPAdded { get; private set; }

        /// <summary>
        /// Set only when the HIP picking status differs. Like the added and merged flags, it is
        /// never cleared, so it stays true after later refreshes that change nothing.
        /// </summary>
        public bool HasPickStatusChanged { get; private set; }

        public byte OldPickStatus { get; private set; }

        public bool HasNumberOfPalletsChanged { get; private set; }

        public int OldNumberOfPallets { get; private set; }

        public bool HasWeightChanged { get; private set; }

        public decimal OldWeight { get; private set; }

        public bool WasDeliveryMerged { get; private set; }

        public Delivery Delivery { get { return null; } set { } }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        #region constructors

        public DeliveryChanger(Delivery delivery)
        {
            this.CurrentDelivery = delivery;
            this.WasSAPAdded = false;
            this.WasHIPAdded = false;
            this.HasPickStatusChanged = false;
            this.OldPickStatus = 0;
            this.HasNumberOfPalletsChanged = false;
            this.OldNumberOfPallets = 0;
            this.HasWeightChanged = false;
            this.OldWeight = 0M;
            this.WasDeliveryMerged = false;
        }

        #endregion



        [NotifyPropertyChangedInvocator]
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region properties stuff

        public void UpdateDeliveryInfo(Delivery oldDelivery)
        {
            if (!oldDelivery.HasSAP && CurrentDelivery.HasSAP)
            {
                this.WasSAPAdded = true;
            }

            if (!oldDelivery.HasHIP && CurrentDelivery.HasHIP)
            {
                this.WasHIPAdded = true;
            }

            if (oldDelivery.PickingStatus != CurrentDelivery.PickingStatus)
            {
                this.HasPickStatusChanged = true;
                this.OldPickStatus = oldDelivery.PickingStatus;
            }

            // Unlike the other flags, the pallet and weight flags are recomputed on every refresh.
            // For example, old PAL 4 and new PAL 5 gives true with OldNumberOfPallets 4. A later
            // refresh that stays at 5 turns the flag off, while OldNumberOfPallets keeps 4.
            if (oldDelivery.PAL != CurrentDelivery.PAL)
            {
                this.HasNumberOfPalletsChanged = true;
                this.OldNumberOfPallets = oldDelivery.PAL;
            }
            else
            {
                this.HasNumberOfPalletsChanged = false;
            }

            if (oldDelivery.Weight != CurrentDelivery.Weight)
            {
                this.HasWeightChanged = true;
                this.OldWeight = oldDelivery.Weight;
            }
            else
            {
                this.HasWeightChanged = false;
            }

            // Counts only the move from not merged to merged, as Delivery.IsMerged reports it.
            if (!oldDelivery.IsMerged && CurrentDelivery.IsMerged)
            {
                this.WasDeliveryMerged = true;
            }
        }
        #endregion
    }
}
