/*
 * Drives route planning through the view models the way the planning screens do. Plan opens
 * DpaDatabase, fills master data and stages SAP rows, then hands back a VMMain built by Planner
 * without its constructor; Planner's LoadDeliveries call turns the staged rows into customers. The
 * tests add routes, drop stops between RouteVM instances, copy stops with split pallets, send
 * stops through local or central xDocks and price routes by TSP. Several tests save the session
 * manually and read the file back with ObjectSerializer to check that stops, copies, xDock choices
 * and prices survive. Each test disposes the DpaDatabase returned by Plan.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using DistributionPlanningAssistant.Model.Model;
using DistributionPlanningAssistant.Model.Session;
using DistributionPlanningAssistant.Utilities;
using DistributionPlanningAssistant.ViewModel;
using SRTools;
using static Tests.Dpa.ModelTests;

namespace Tests.Dpa
{
    // Trasy tak, jak je łączą ekrany Planning/StaticRoute: VMMain.AddRoute, RouteVM.Drop, Route, Stop, ceny
    public class RouteTests
    {
        // VMMain(DataModel) woła GetAndSortCustomers, które nazywa MessageBox (WPF nie ładuje się tutaj),
        // więc stan po konstruktorze jest ustawiany wprost: model, klienci z LoadDeliveries, pusta lista tras.
        private static VMMain Planner(DataModel model)
        {
            // GetUninitializedObject also skips field initializers, so every member the tests
            // reach has to be set here by reflection.
            var vm = (VMMain)RuntimeHelpers.GetUninitializedObject(typeof(VMMain));
            typeof(VMMain).GetField("_Model", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(vm, model);
            // The customer list is the return value of LoadDeliveries, so the rows staged by Plan
            // are read at this point.
            typeof(VMMain).GetProperty(nameof(VMMain.Customers)).SetValue(vm, new ObservableCollection<Customer>(model.LoadDeliveries()));
            typeof(VMMain).GetProperty(nameof(VMMain.Routes)).SetValue(vm, new ObservableCollection<RouteVM>());
            return vm;
        }

        /// <summary>
        /// The DpaDatabase is returned, not disposed, so the caller keeps it open for the whole
        /// test. The base rows give SKLEP0001 from SAP and SKLEP0002 through groupage GRUPA0001,
        /// while SKLEP0003 comes from the schedule; rows in more are appended.
        /// </summary>
        private static (DpaDatabase, VMMain) Plan(params object[] more)
        {
            var dpa = new DpaDatabase();
            DpaDatabase.FillMasterData();
            // BuildRoute and SaveSession are expected to write into these folders, so they are
            // created up front.
            Directory.CreateDirectory("AutoSaves");
            Directory.CreateDirectory("ManualSaves");
            var model = new DataModel(Thursday);
            Load(new object[] { Sap(80000001, "SKLEP0001", 1200), Sap(80000002, "GRUPA0001", 800) }.Concat(more).ToArray());
            return (dpa, Planner(model));
        }

        private static Customer Shop(VMMain vm, string id) => vm.Customers.Single(c => c.ID == id);

        [Fact]
        public void group_and_customers_dropped_onto_routes_stops_moved_removed_and_deleted_route_gives_customers_back()
        {
            var (dpa, vm) = Plan();
            using var _ = dpa;

            vm.AddRoute(vm.Customers.ToList());
            var first = vm.Routes.Single();
            // One stop per customer, numbered from 1. Pallets sum to 3 + 3 + 5 over the three
            // customers.
            Assert.Equal(3, first.Stops.Count);
            Assert.All(vm.Customers, c => Assert.True(c.IsOnRoute));
            Assert.Equal(new[] { 1, 2, 3 }, first.Route.Stops.Select(s => s.Sequence));
            Assert.Equal(3m + 3 + 5, first.Route.PalletsSum);

            // Adding a customer that is already on a route moves it, so it leaves the first route
            // instead of appearing twice.
            vm.AddRoute(new List<Customer> { Shop(vm, "SKLEP0003") });
            var second = vm.Routes.Last();
            Assert.Equal(new[] { "SKLEP0001", "SKLEP0002" }, first.Route.Stops.Select(s => s.Customer.ID));
            Assert.Equal("SKLEP0003", second.Route.Stops.Single().Customer.ID);

            var stop = first.Route.Stops.First();
            // Moving (not copying) the first stop with all its pallets appends SKLEP0001 after
            // SKLEP0003 on the second route.
            second.Drop(stop, false, stop.PAL);
            // Dropping a stop that is already on the route reorders it to SelectedStop, here the
            // front.
            second.SelectedStop = 0;
            second.Drop(second.Route.Stops.Last(), false);
            Assert.Equal(new[] { "SKLEP0001", "SKLEP0003" }, second.Route.Stops.Select(s => s.Customer.ID));
            Assert.Equal("SKLEP0002", first.Route.Stops.Single().Customer.ID);

            first.RemoveStop(Shop(vm, "SKLEP0002"));
            Assert.False(Shop(vm, "SKLEP0002").IsOnRoute);
            Assert.False(first.HasStops);

            // Building marks the route's customers built and writes exactly one auto save;
            // ActivateRoute clears IsBuilt again.
            second.BuildRoute();
            Assert.True(second.Route.isBuildNotReported);
            Assert.True(Shop(vm, "SKLEP0001").IsBuilt);
            Assert.Single(Directory.GetFiles("AutoSaves"));
            second.ActivateRoute();
            Assert.False(Shop(vm, "SKLEP0001").IsBuilt);

            // VMMain.DeleteRoute oddaje klientów przez AddOrMergeCustomer, który przebudowuje drzewo (CustomerTree czyta Status: WPF)
            var givenBack = new List<Customer>();
            // The callback collects each given-back customer, in stop order.
            vm.GetModel().DeleteRoute(second.Route, givenBack.Add);
            Assert.Empty(vm.GetModel().Routes.Where(r => r == second.Route));
            Assert.Equal(new[] { "SKLEP0001", "SKLEP0003" }, givenBack.Select(c => c.ID));
            Assert.All(vm.Customers, c => Assert.False(c.IsOnRoute));
        }

        [Fact]
        public void copy_splits_pallets_between_routes_and_the_session_loads_back_with_copies_and_Xdock_choice()
        {
            var (dpa, vm) = Plan();
            using var _ = dpa;
            vm.AddRoute(new List<Customer> { Shop(vm, "SKLEP0003") });
            vm.AddRoute(new List<Customer> { Shop(vm, "SKLEP0001") });
            var (first, second) = (vm.Routes[0], vm.Routes[1]);
            var original = first.Route.Stops.Single();

            // Copying with 2 pallets splits SKLEP0003's 5: the original keeps 3 and the copy gets
            // 2, and both share one Customer.
            second.Drop(original, true, 2);

            var copy = second.Route.Stops.Single(s => s.Customer.ID == "SKLEP0003");
            Assert.Same(original.Customer, copy.Customer);
            Assert.Equal((3, 2), (original.PAL, copy.PAL));
            Assert.Equal(5, copy.Customer.SumPALWhenCopy);
            // Validation compares original plus copy with SumPALWhenCopy. Raising the copy to 3
            // gives 3 + 3 = 6 against 5, so the original turns invalid and the original's route
            // raises PalletsSum.
            Assert.True(copy.PALValidation);
            var refreshed = new List<string>();
            first.Route.PropertyChanged += (sender, e) => refreshed.Add(e.PropertyName);
            copy.PAL = 3;
            Assert.False(original.PALValidation);
            Assert.Contains("PalletsSum", refreshed);
            copy.PAL = 2;
            // The chosen xDock is an instance from Stop.XdockRecordsMasterData, because after
            // loading it is compared by reference.
            original.SelectedXDock = Stop.XdockRecordsMasterData.Single(x => x.ShipToID == "CHILI0006");

            SaveManager.SaveSession(vm.GetModel(), true);
            var loaded = new ObjectSerializer<DataModel>().GetSerializedObject(Path.Combine("ManualSaves", "10-12-2026.dpa"));
            var loadedOriginal = loaded.Routes[0].Stops.Single();
            var loadedCopy = loaded.Routes[1].Stops.Single(s => s.Customer.ID == "SKLEP0003");
            // After deserialisation the shared customer is still one object.
            Assert.Same(loadedOriginal.Customer, loadedCopy.Customer);
            Assert.Equal((3, 2), (loadedOriginal.PAL, loadedCopy.PAL));
            Assert.Same(Stop.XdockRecordsMasterData.Single(x => x.ShipToID == "CHILI0006"), loadedOriginal.SelectedXDock);

            // Removing the copy hands its 2 pallets back, so the original returns to 5 and the
            // customer has no copy.
            second.RemoveStop(copy.Customer);
            Assert.False(original.Customer.HasCopy);
            Assert.True(original.Customer.IsOnRoute);
            Assert.Equal(5, original.PAL);
        }

        [Fact]
        public void customer_moved_between_routes_refreshes_only_the_route_it_is_on()
        {
            var (dpa, vm) = Plan();
            using var _ = dpa;
            vm.AddRoute(new List<Customer> { Shop(vm, "SKLEP0003") });
            vm.AddRoute(new List<Customer> { Shop(vm, "SKLEP0002") });
            var (first, second) = (vm.Routes[0], vm.Routes[1]);
            var shop = Shop(vm, "SKLEP0001");
            // The back-and-forth leaves the customer on the first route. Handlers are attached
            // only after these moves, so the moves themselves are not recorded.
            first.Drop(shop, false);
            second.Drop(shop, false);
            first.Drop(shop, false);
            var refreshed = new List<RouteVM>();
            foreach (var route in vm.Routes)
                route.PropertyChanged += (sender, e) => { if (e.PropertyName == nameof(RouteVM.Stops)) refreshed.Add((RouteVM)sender); };

            shop.Deliveries.Single().CancelDelivery();

            // trasa, na której jest klient: raz od zmiany klienta i raz od listy przystanków; trasa, z której zszedł: wcale
            Assert.Equal(new[] { first, first }, refreshed);
        }

        [Fact]
        public void TSP_prices_KM_price_and_local_and_central_Xdock_prices_make_the_route_price()
        {
            var (dpa, vm) = Plan(Sap(80000004, "SKLEP0004", 5500));
            using var _ = dpa;
            vm.AddRoute(new List<Customer> { Shop(vm, "SKLEP0001"), Shop(vm, "SKLEP0003") });
            var rvm = vm.Routes.Single();

            Assert.Equal(new long[] { 111, 20162413 }, rvm.TSPs.Select(t => t.TSPID).OrderBy(t => t));
            Assert.Equal(20162413, rvm.DefaultTSP.TSPID);
            // CostTSPCalculator fills each TSP's per-kilometre PriceValue: 3 for TSP 111 and 2.5
            // for the default.
            rvm.CostTSPCalculator();
            Assert.Equal((3m, 2.5m), (rvm.TSPs.Single(t => t.TSPID == 111).PriceValue, rvm.DefaultTSP.PriceValue));
            rvm.SetTspToRoute(rvm.DefaultTSP);
            Assert.Equal(300m, Shop(vm, "SKLEP0003").Distance.DistanceDC);
            // KMPrice = 2.5 × 300 = 750, using SKLEP0003's DC distance; with no xDock this is the
            // whole route price.
            Assert.Equal(2.5m * 300, rvm.Route.KMPrice);
            Assert.Equal(750m, rvm.Route.RoutePrice);
            SaveManager.SaveSession(vm.GetModel(), true);
            var loaded = new ObjectSerializer<DataModel>().GetSerializedObject(Path.Combine("ManualSaves", "10-12-2026.dpa"));
            // The KM price is rebuilt on the loaded model through a fresh RouteVM and still comes
            // to 750.
            Assert.Equal(750m, new RouteVM(loaded.Routes.Single(), Planner(loaded)).Route.KMPrice);

            var local = rvm.Route.Stops.First();
            // Sending SKLEP0001 through its local xDock puts a CHILI0001 xDock stop at the front
            // holding the original stop. The stop count stays 2, and both customers' pallets, 3 +
            // 5, stay counted.
            local.IsGoingThroughtXDockLocal = true;
            var xdock = rvm.Route.Stops.First();
            Assert.True(xdock.isXdockStop);
            Assert.Equal("CHILI0001", xdock.Customer.ID);
            Assert.Same(local, xdock.XdocCustomers.Single());
            Assert.Equal(2, rvm.Route.Stops.Count);
            Assert.Equal(3m + 5, rvm.Route.PalletsSum);
            // Local xDock handling costs 50 per pallet of SKLEP0001: 50 × 3 = 150, added to the
            // 750 KM price.
            Assert.Equal(50m * 3, rvm.Route.LocalXDockPrice);
            Assert.Equal(750m + 150, rvm.Route.RoutePrice);

            local.IsGoingThroughtXDockLocal = false;
            // Leaving the xDock puts SKLEP0001 back after SKLEP0003, not at its old place.
            Assert.Equal(new[] { "SKLEP0003", "SKLEP0001" }, rvm.Route.Stops.Select(s => s.Customer.ID));
            rvm.Route.IsXDockCentral = true;
            // With a central xDock the price is 80 per pallet for all 8 pallets, 640, and the KM
            // price is no longer part of it.
            Assert.Equal(80m * 3 + 80m * 5, rvm.Route.RoutePrice);
            // wiersz cennika bez ceny: cena 1 za paletę jak przy cenie zerowej
            Assert.Equal(11m, Shop(vm, "SKLEP0004").Prices.PriceXDockLocal);
        }

        [Fact]
        public void customers_without_local_Xdock_share_one_unknown_Xdock_stop_and_load_back()
        {
            var (dpa, vm) = Plan(Sap(80000007, "BRAK00001", 100), Sap(80000008, "BRAK00002", 100));
            using var _ = dpa;
            vm.AddRoute(new List<Customer> { Shop(vm, "BRAK00001"), Shop(vm, "BRAK00002") });
            var route = vm.Routes.Single().Route;
            var (first, second) = (route.Stops[0], route.Stops[1]);

            // Neither customer has a local xDock, so both land in one shared stop with the
            // placeholder id Nieznany, in the order they were switched.
            first.IsGoingThroughtXDockLocal = true;
            second.IsGoingThroughtXDockLocal = true;

            var unknown = route.Stops.Single();
            Assert.Equal("Nieznany", unknown.Customer.ID);
            Assert.Equal(new[] { first, second }, unknown.XdocCustomers);
            Assert.Null(first.SelectedXDock.ShipToID);  // lista cbXdockLocal nie zna xDocka klienta

            SaveManager.SaveSession(vm.GetModel(), true);
            var loaded = new ObjectSerializer<DataModel>().GetSerializedObject(Path.Combine("ManualSaves", "10-12-2026.dpa"));
            // After the round trip, the customer inside the shared stop still has no LocalXDockID.
            Assert.Null(loaded.Routes.Single().Stops.Single().XdocCustomers[0].Customer.LocalXDockID);

            first.IsGoingThroughtXDockLocal = false;
            // Taking the first customer out of the shared stop appends it after the xDock stop,
            // which still holds the second.
            Assert.Equal(new[] { "Nieznany", "BRAK00001" }, route.Stops.Select(s => s.Customer.ID));
        }
    }
}
