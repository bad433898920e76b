/*
 * Arranges customers into a tree for display: nodes built with only a name are group nodes whose
 * Customers stays null, and nodes built with a customer are leaves holding that one customer.
 * Counts and GetCustomers recurse from a node down to its leaves. A leaf contributes only when its
 * customer is not on a route and either scheduled orders are shown or its status is not
 * OnSchedule. Notifications travel the other way: a leaf reacts to its customer's CustomerChanged
 * event, and each parent re-raises its children's PropertyChanged events, so bound views refresh
 * up to the root.
 */
using DistributionPlanningAssistant.Model.Session;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DistributionPlanningAssistant.Model.Model
{
    [Serializable]
    public class CustomerTree: INotifyPropertyChanged
    {
        /// <summary>
        /// The handler list is excluded from serialization, so a deserialized tree starts with no
        /// subscribers, including the parent subscriptions that AddChild made.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        public bool AreScheduleOrdersVisible
        {
            get
            {
                return _AreScheduleOrdersVisible;
            }
            // The value is stored here and pushed down to every descendant, but only the leaves'
            // stored values decide what is counted.
            set
            {
                _AreScheduleOrdersVisible = value;
                setScheduleOrdersVisibility(_AreScheduleOrdersVisible);
            }
        }

        /// <summary>
        /// Defaults to true, so a new leaf counts OnSchedule customers until visibility is switched
        /// off.
        /// </summary>
        private bool _AreScheduleOrdersVisible = true;

        public ObservableCollection<Customer> Customers { get; set; }
        /// <summary>
        /// Reads the first element, so it must only be used on leaves; on a group node Customers is
        /// null and the getter throws. The private setter appends rather than replaces.
        /// </summary>
        public Customer Customer
        {
            get
            {
                return Customers[0];
            }
            private set {
                Customers.Add(value);
            }
        }
        public ObservableCollection<CustomerTree> ChildTrees { get; set; }
        /// <summary>
        /// Counts direct children only, not all descendants.
        /// </summary>
        public int NbrOfChildren
        {
            get
            {
                return ChildTrees.Count;
            }
        }
        public int NbrOfCustomers
        {
            get
            {
                return getNumberOfCustomers();
            }
        }

        public int NbrOfDeliveries
        {
            get
            {
                return getNumberOfDeliveries();
            }
        }

        public decimal NbrOfPallets
        {
            get
            {
                return getNumberOfPallets();
            }
        }

        public bool HasKids
        {
            get
            {
                bool has_kids = NbrOfChildren > 0;
                return has_kids ;
            }
        }

        /// <summary>
        /// Unlike HasKids, this asks whether any counted customer exists below the node; a group
        /// whose only leaves are on routes has kids but no visible kids.
        /// </summary>
        public bool HasVisibleKids
        {
            get
            {
                if(NbrOfCustomers > 0)
                {
                    return true;
                }                
                else
                {
                    return false;
                }
            }           
        }

        public string NodeName { get; private set; }

        /// <summary>
        /// Leaves Customers null, which is what marks this node as a group in the counting methods
        /// and in Equals.
        /// </summary>
        public CustomerTree(string nodeName)
        {
            NodeName = nodeName;
            ChildTrees = new ObservableCollection<CustomerTree>();
        }

        public CustomerTree(string nodeName, Customer customer)
        {
            NodeName = nodeName;
            ChildTrees = new ObservableCollection<CustomerTree>();
            // Customers must exist before the next line, because the Customer setter adds to it.
            Customers = new ObservableCollection<Customer>();
            Customer = customer;
            // Any change to the customer re-raises this leaf's aggregate properties, which then
            // bubble up through the parents.
            Customer.CustomerChanged += NotifyChangesOnTree;

        }

        /// <summary>
        /// Subscribing before notifying means later changes in the new child also reach this node,
        /// and the notification makes this node's own counts refresh now.
        /// </summary>
        public void AddChild(CustomerTree tree)
        {
            ChildTrees.Add(tree);
            tree.PropertyChanged += ChildPropertyChanged;
            NotifyChangesOnTree(this, EventArgs.Empty);
        }

        internal void RemoveChild(CustomerTree treeToRemove)
        {
            treeToRemove.PropertyChanged -= ChildPropertyChanged;
            ChildTrees.Remove(treeToRemove);
        }

        /// <summary>
        /// Each child event leads to seven events here, so one leaf change reaches its parent as
        /// seven events and its grandparent as forty-nine.
        /// </summary>
        void ChildPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyChangesOnTree(this, e);
        }

        private void NotifyChangesOnTree(object sender, EventArgs e)
        {
            NotifyPropertyChanged("Customers");
            NotifyPropertyChanged("ChildTrees");
            NotifyPropertyChanged("NbrOfCustomers");
            NotifyPropertyChanged("NbrOfPallets");
            NotifyPropertyChanged("NbrOfChildren");
            NotifyPropertyChanged("NbrOfDeliveries");
            NotifyPropertyChanged("HasVisibleKids");
        }

        /// <summary>
        /// Example: a group with leaves A (not on route, status OnSchedule) and B (not on route,
        /// other status) returns both while scheduled orders are visible, and only B after
        /// visibility is set to false.
        /// </summary>
        public List<Customer> GetCustomers()
        {
            List<Customer> results = new List<Customer>(); 
            if (HasKids)
            {
                foreach( CustomerTree child in ChildTrees)
                {
                    results.AddRange(child.GetCustomers());
                }
            }
            else if (Customers != null) //węzeł grupy bez dzieci nie ma klienta
            {
                if (!Customer.IsOnRoute)
                {
                    if(_AreScheduleOrdersVisible || Customer.Status != DeliveryStatuses.OnSchedule)
                    {
                        results.Add(Customer);
                    }
                }
            }
            return results;

        }

        /// <summary>
        /// Follows the same filter as GetCustomers, so NbrOfCustomers always equals the length of
        /// GetCustomers() for the same state.
        /// </summary>
        int getNumberOfCustomers()
        {
            int result = 0;
            if (HasKids)
            {
                foreach( CustomerTree child in ChildTrees)
                {
                    result = result + child.NbrOfCustomers;
                }
                return result;
            }
            else if (Customers != null) //węzeł grupy bez dzieci nie ma klienta
            {
                if (!Customer.IsOnRoute)
                {
                    if(_AreScheduleOrdersVisible || Customer.Status != DeliveryStatuses.OnSchedule)
                    {
                        return 1;
                    }
                }
            }

            return 0;
        }


        int getNumberOfDeliveries()
        {
            int result = 0;
            if (HasKids)
            {
                foreach (CustomerTree child in ChildTrees)
                {
                    result = result + child.NbrOfDeliveries;
                }
                return result;
            }
            else if (Customers != null) //węzeł grupy bez dzieci nie ma klienta
            {
                if (!Customer.IsOnRoute)
                {
                    if (_AreScheduleOrdersVisible || Customer.Status != DeliveryStatuses.OnSchedule)
                    {
                        // A counted leaf contributes all of its customer's deliveries, not 1.
                        return Customer.Deliveries.Count;
                    }
                }
            }

            return 0;
        }

        int getNumberOfPallets()
        {
            int nbrOfPalets = 0;

            if (HasKids)
            {
                foreach ( CustomerTree child in ChildTrees)
                {
                    // A group's pallet total is the sum of the leaf values of PAL that pass the
                    // same filter.
                    nbrOfPalets = nbrOfPalets + child.getNumberOfPallets();
                }
                return nbrOfPalets;
            }
            else if (Customers != null) //węzeł grupy bez dzieci nie ma klienta
            {
                if (!Customer.IsOnRoute)
                {
                    if (_AreScheduleOrdersVisible || Customer.Status != DeliveryStatuses.OnSchedule)
                    {
                        return Customer.PAL;
                    }
                }

            }
            return 0;
        }
        /// <summary>
        /// Every call in this class passes an explicit name, so the caller-name default is not used
        /// here.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName]string propertyName = "")
        {
            // Take a copy to prevent thread issues
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Only leaves and childless groups raise notifications; parents learn of the change
        /// through ChildPropertyChanged.
        /// </summary>
        void setScheduleOrdersVisibility(bool visibility)
        {
            if (HasKids) {
                foreach(CustomerTree child in ChildTrees)
                {
                    child.AreScheduleOrdersVisible = visibility;
                }
            }
            else
            {
                NotifyChangesOnTree(this, EventArgs.Empty);
            }
        }

        public override int GetHashCode()
        {
            //równe węzły mają tę samą nazwę (liść: ID klienta)
            return this.NodeName?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// Leaves compare equal when their customers match under CustomerEqualityComparer, and
        /// groups compare by NodeName; a leaf never equals a group.
        /// </summary>
        public override bool Equals(object obj)
        {

            var _CustomerTree = obj as CustomerTree;
            if (_CustomerTree  != null )
            {
                if (this.Customers != null)
                {
                    var comparer = new CustomerEqualityComparer();
                    // Checking the other node's Customers first keeps its Customer getter from
                    // being called on a group node.
                    return _CustomerTree.Customers != null && comparer.Equals(this.Customer, _CustomerTree.Customer);
                }
                else
                {
                    return this.NodeName == _CustomerTree.NodeName;
                }
            }
            else
            {
                return false;
            }
        }
    }
}
