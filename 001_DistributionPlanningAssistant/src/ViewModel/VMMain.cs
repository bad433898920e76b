/*
 * Main view model for one planning day. It wraps a DataModel and exposes its customers, a
 * four-level tree built from them (region, Paczka, PLOD, customer) and the route view models. Both
 * constructors load the customers and build the tree; the DataModel constructor also wraps the
 * routes already in the model. UpdateModel, AddOrMergeCustomer and CheckCustomersRouteFlag reload
 * or change Customers and then call MakeUpdateTree. MakeUpdateTree merges a freshly built tree
 * into RootTree rather than replacing it, so bound UI keeps its existing nodes.
 */
using DistributionPlanningAssistant.Model.Model;
using DistributionPlanningAssistant.Model.Session;
using DistributionPlanningAssistant.UserControls;
using DistributionPlanningAssistant.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace DistributionPlanningAssistant.ViewModel
{
    public class VMMain : INotifyPropertyChanged
    {
        public ObservableCollection<Customer> Customers { get; private set; }
        public ObservableCollection<RouteVM> Routes { get; private set; }
        /// <summary>
        /// Comes from the shared VmErrors instance, and each constructor resets that shared
        /// instance's plan date.
        /// </summary>
        public VmErrors VmErrors { get; }

        private DataModel _Model = null;
        public CustomerTree RootTree { get; private set; }

        /// <summary>
        /// Counts constructions and UpdateModel calls; a new instance starts at 1.
        /// </summary>
        public int NbrOfUpdates { get; private set; }

        private bool _AreScheduleOrdersVisible;
        /// <summary>
        /// The setter pushes the flag into RootTree and raises change events for both properties,
        /// showing a wait cursor while the tree reacts.
        /// </summary>
        public bool AreScheduleOrdersVisible
        {
            set
            {
                using (new WaitCursor())
                {
                    _AreScheduleOrdersVisible = value;
                    NotifyPropertyChanged("AreScheduleOrdersVisible");
                    RootTree.AreScheduleOrdersVisible = _AreScheduleOrdersVisible;
                    NotifyPropertyChanged("RootTree");
                }
            }
            get
            {
                return _AreScheduleOrdersVisible;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public VMMain(DateTime dateTime)
        {
            NbrOfUpdates++;
            // The field is set directly because the property setter dereferences RootTree, which
            // is still null at this point.
            _AreScheduleOrdersVisible = false;
            _Model = new DataModel(dateTime);
            VmErrors = VmErrors.GetInstance();
            VmErrors.SetPlanForDate(dateTime);
            // Customers must be loaded before MakeUpdateTree, because MakeTree groups the
            // Customers collection.
            GetAndSortCustomers();
            MakeUpdateTree();
            Routes = new ObservableCollection<RouteVM>();
        }

        public VMMain(DataModel dataModel)
        {
            NbrOfUpdates++;
            _AreScheduleOrdersVisible = false;
            _Model = dataModel;
            VmErrors = VmErrors.GetInstance();
            VmErrors.SetPlanForDate(dataModel.PlanForDay);
            GetAndSortCustomers();
            MakeUpdateTree();
            Routes = new ObservableCollection<RouteVM>();
            // Wraps each route already stored in the loaded model, in the model's order.
            foreach (var r in dataModel.Routes)
            {
                Routes.Add(new RouteVM(r, this));
            }

        }

        /// <summary>
        /// Returns the live model instance held by this view model.
        /// </summary>
        public DataModel GetModel()
        {
            return _Model;
        }

        /// <summary>
        /// The first call builds Customers sorted by Paczka, then PLOD, then PAL descending. Later
        /// calls only append customers that CustomerEqualityComparer does not find, so the sort
        /// order is not kept and no customer is removed.
        /// </summary>
        private void GetAndSortCustomers()
        {
            try
            {
                if (Customers == null)
                {
                    Customers = new ObservableCollection<Customer>(from d in _Model.LoadDeliveries()
                                                                   orderby d.PlodInfo.Paczka, d.PlodInfo.PLOD, d.PAL descending
                                                                   select d);
                }
                else
                {
                    var comparer = new CustomerEqualityComparer();


                    // ToList materializes the lazy Except before Customers, which the query reads,
                    // is modified.
                    foreach (var customer in _Model.LoadDeliveries().Except(Customers, comparer).ToList())
                    {
                        Customers.Add(customer);
                    }
                }
                NotifyPropertyChanged("Customers");
            }
            catch (Exception e)
            {
                // If the load fails, the message box is shown and Customers keeps its previous
                // value, which may be null.
                MessageBox.Show("Error in getting Customers for tree in VMMain. " + e.Message + e.InnerException?.Message, "Error", MessageBoxButton.OK);
            }
        }



        /// <summary>
        /// The first call stores the new tree. Later calls add new branches and then remove stale
        /// ones inside the existing RootTree.
        /// </summary>
        private void MakeUpdateTree()
        {
            var tempTree = MakeTree();

            if (RootTree == null)
            {
                RootTree = tempTree;
                RootTree.AreScheduleOrdersVisible = AreScheduleOrdersVisible;
            }
            else
            {
                UpdateTree(tempTree, RootTree);
                UpdateTreeRemove(tempTree, RootTree);
            }

        }

        /// <summary>
        /// Groups Customers by region, then Paczka, then PLOD; each leaf is keyed by the customer
        /// ID and holds the customer.
        /// </summary>
        private CustomerTree MakeTree()
        {
            var rootNode = new CustomerTree("root");

            // When Customers is null, the result is a root node with no children.
            var regions = Customers?.GroupBy(d => d.PlodInfo.Region);

            if (regions != null)
            {
                foreach (var region in regions)
                {
                    var regionNode = new CustomerTree(region.Key);
                    rootNode.AddChild(regionNode);
                    var packages = from d in region.ToList()
                                group d by d.PlodInfo.Paczka into g
                                select g;

                    foreach (var package in packages)
                    {
                        var packageNode = new CustomerTree(package.Key);
                        regionNode.AddChild(packageNode);
                        var plods = from d in package.ToList()
                                    group d by d.PlodInfo.PLOD into g
                                    select g;
                        foreach (var plod in plods.ToList())
                        {
                            var plodNode = new CustomerTree(plod.Key);
                            packageNode.AddChild(plodNode);


                            foreach (var customer in plod.ToList())
                            {
                                CustomerTree customerNode = new CustomerTree(customer.ID.ToString(), customer);
                                plodNode.AddChild(customerNode);
                            }
                        }
                    }
                }
            }
            return rootNode;
        }



        /// <summary>
        /// Child matching relies on CustomerTree.Equals. A matched subtree is revisited only when
        /// its NbrOfCustomers differs, and an unmatched new subtree is attached whole.
        /// </summary>
        private void UpdateTree(CustomerTree newTree, CustomerTree oldTree)
        {
            foreach (var newTier in newTree.ChildTrees)
            {

                var c = oldTree.ChildTrees.Where(dt => dt.Equals(newTier)).FirstOrDefault();
                if (c != null)
                {
                    if (newTier.NbrOfCustomers != c.NbrOfCustomers)
                    {
                        UpdateTree(newTier, c);
                    }
                }
                else
                {
                    oldTree.AddChild(newTier);
                }
            }

        }

        private void UpdateTreeRemove(CustomerTree newTree, CustomerTree oldTree)
        {
            // Removals are collected first and applied after the loop, because removing children
            // while enumerating ChildTrees would break the enumeration.
            var removeLeaves = new List<Tuple<CustomerTree, CustomerTree>>();
            foreach (var oldTier in oldTree.ChildTrees)
            {
                var c = newTree.ChildTrees.Where(dt => dt.Equals(oldTier)).FirstOrDefault();
                if (c != null)
                {
                    // When the matching new node has a non-null Customers, the old child is
                    // removed if its Customer reference differs; otherwise the method recurses one
                    // level down.
                    if (c.Customers != null)
                    {
                        if (c.Customer != oldTier.Customer)
                        {
                            removeLeaves.Add(new Tuple<CustomerTree, CustomerTree>(oldTree, oldTier));
                        }
                    }
                    else
                    {
                        UpdateTreeRemove(c, oldTier);
                    }
                }
                else
                {
                    // Old nodes with no match in the new tree are removed.
                    removeLeaves.Add(new Tuple<CustomerTree, CustomerTree>(oldTree, oldTier));
                }
            }

            foreach (var leaf in removeLeaves)
            {
                leaf.Item1.RemoveChild(leaf.Item2);
            }
        }



        public void DeleteRoute(RouteVM route)
        {
            // AddOrMergeCustomer is handed to the model as a callback, and the model route is
            // deleted before its view model leaves Routes.
            _Model.DeleteRoute(route.Route, AddOrMergeCustomer);
            Routes.Remove(route);
            NotifyPropertyChanged("Routes");
        }



        public void UpdateModel()
        {
            using (new WaitCursor())
            {
                NbrOfUpdates++;
                GetAndSortCustomers();
                MakeUpdateTree();
                NotifyPropertyChanged("RootTree");
            }
        }




        /// <summary>
        /// Registers the route both in the model's list and in Routes, so the two lists stay
        /// parallel.
        /// </summary>
        private RouteVM CreateRoute(string routeStaticName)
        {
            var newRoute = new Model.Session.Route(routeStaticName, _Model.PlanForDay, _Model);
            _Model.Routes.Add(newRoute);
            var routeVM = new RouteVM(newRoute, this);
            Routes.Add(routeVM);
            NotifyPropertyChanged("Routes");
            return routeVM;
        }

        /// <summary>
        /// The route is created before the copy dialog opens and stays in both lists whatever the
        /// dialog's outcome.
        /// </summary>
        public void AddRoute(Customer customer, bool toCopy, Stop stop = null)
        {
            var route = CreateRoute(customer.PL0D);
            if (toCopy && stop != null)
            {
                var copyCustomerWindow = new CopyCustomerWindow(stop, this);
                copyCustomerWindow.ShowDialog();
                if (copyCustomerWindow.CloseByButton)
                {

                    // A new customer from the dialog is dropped and both routes are annotated;
                    // otherwise the current stop is dropped as a copy using PalToFullCopy.
                    if (copyCustomerWindow.NewCustomer != null)
                    {
                        route.Drop(copyCustomerWindow.NewCustomer, false);
                        Utilities.RouteAdnotation.PrintAdnotations(copyCustomerWindow.customer, stop.Route, copyCustomerWindow.NewCustomer, route.Route);
                    }
                    else
                    {
                        route.Drop(copyCustomerWindow.CurrentStop, true, copyCustomerWindow.PalToFullCopy);
                    }
                }
            }
            else
            {
                route.Drop(customer, toCopy);
            }
        }

        /// <summary>
        /// An empty list does nothing; otherwise one route, named from the first customer's PL0D,
        /// receives every customer.
        /// </summary>
        public void AddRoute(List<Customer> Customers)
        {
            var customer = Customers.FirstOrDefault();

            if (customer != null)
            {
                var route = CreateRoute(customer.PL0D);
                foreach (var Customer in Customers)
                {
                    route.Drop(Customer, false);
                }
            }
        }


        public void AddOrMergeCustomer(Customer customer)
        {
            // Only customers with the same ID and isTeldarel value that are not on a route count
            // as matches.
            var existingCustomers = Customers.Where(c => c.ID == customer.ID && !c.IsOnRoute && c.isTeldarel == customer.isTeldarel).ToList();
            // With two or more matches, the last match is merged into the first and removed; the
            // incoming customer itself is not merged in this branch.
            if (existingCustomers.Count > 1)
            {
                existingCustomers.First().MergeCustomers(existingCustomers.Last());
                Customers.Remove(existingCustomers.Last());
            }
            else if (existingCustomers.Count == 1)
            {
                // A single match absorbs the incoming customer unless the two are equal.
                if (!existingCustomers.First().Equals(customer))
                {
                    existingCustomers.First().MergeCustomers(customer);
                }
            }
            else
            {
                Customers.Add(customer);
            }
            MakeUpdateTree();
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is passed.
        /// </summary>
        private void NotifyPropertyChanged(
            [CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this,
                new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Calls BuildMovement(false) on each customer flagged as on a route that no RouteVM holds,
        /// then refreshes the tree.
        /// </summary>
        public void CheckCustomersRouteFlag()
        {
            foreach (var customer in Customers)
            {
                if (customer.IsOnRoute)
                {
                    bool enabled = false;
                    foreach (var routeVM in Routes)
                    {
                        // The |= operator still calls HasCustomer on every route after a match is
                        // found.
                        enabled |= routeVM.HasCustomer(customer);
                    }
                    if (!enabled)
                    {
                        customer.BuildMovement(false);

                    }
                }
            }

            MakeUpdateTree();
        }
    }
}
