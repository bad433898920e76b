/*
 * Builds a planning day from locally staged SAP and HIP rows. The helpers create rows with a fixed
 * route, shipping point and plan day and stage them in LocalDB. A DataModel for that day then
 * turns them into customers and deliveries through LoadDeliveries. The first test runs one load
 * and then a second load on the same model, checking that existing customers and deliveries are
 * updated in place. The second test builds Delivery objects directly to pin down where pallet
 * counts come from. Both tests open DpaDatabase and fill master data first, because customers are
 * looked up there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DistributionPlanningAssistant.DWH;
using DistributionPlanningAssistant.Model.Model;
using DistributionPlanningAssistant.Model.Session;

namespace Tests.Dpa
{
    // Sesja na dzień i dostawy z LocalDB (DataModel.LoadDeliveries), reguły palet dostawy
    public class ModelTests
    {
        /// <summary>
        /// Shared with RouteTests through the static import. Sap and Hip stamp it as the delivery
        /// and requested date, and Hip puts the order time one day earlier.
        /// </summary>
        public static readonly DateTime Thursday = new DateTime(2026, 12, 10);

        public static DaneSAP Sap(decimal delivery, string shipTo, decimal netWeight)
            => new DaneSAP { Delivery = delivery, Route = "PL0D01", ShipTo = shipTo, ShippingPoint = "694", NetWeight = netWeight, DeliveryDate = Thursday };

        /// <summary>
        /// Only palMD, pal and status vary between orders. The weight is fixed at 900, and a
        /// mergingID of zero leaves the order unmerged.
        /// </summary>
        public static DaneHIP Hip(decimal order, string shipTo, long palMD, long pal, long status, long mergingID = 0)
            => new DaneHIP { OrderID = order, StaticRoute = "PL0D01", ShipToID = shipTo, MergingID = mergingID, Preformatting = false, PalMD = palMD, Pal = pal, Weight = 900, Status = status, Car = 0, OrderType = "ZOR", OrderTime = Thursday.AddDays(-1), RequestDelDate = Thursday, CustomerOrderID = "Z-" + order };

        // Nowa sesja + dane lokalne (jak po kafelkach DaneSAP/DaneHIP) -> klienci drzewa planowania
        public static DataModel Session(params object[] rows)
        {
            // The model is created before the rows are staged, so LoadDeliveries reads whatever
            // Load has just saved.
            var model = new DataModel(Thursday);
            Load(rows);
            model.LoadDeliveries();
            return model;
        }

        internal static void Load(params object[] rows)
        {
            using var db = new LocalDB();
            // OfType lets one params array mix both row kinds; objects of any other type are
            // dropped.
            db.DaneSAPs.AddRange(rows.OfType<DaneSAP>());
            db.DaneHIPs.AddRange(rows.OfType<DaneHIP>());
            db.SaveChanges();
        }

        [Fact]
        public void new_session_builds_customers_from_SAP_HIP_groupage_and_schedule_then_updates_on_next_load()
        {
            using var dpa = new DpaDatabase();
            DpaDatabase.FillMasterData();
            // This row is staged before the session. The test expects the staging table to be
            // empty afterwards and SKLEP0001 to hold only delivery 80000001, so this row never
            // becomes a delivery.
            Load(Sap(1, "SKLEP0001", 1));

            var model = Session(Sap(80000001, "SKLEP0001", 1200), Hip(80000001, "SKLEP0001", 3, 2, 2),
                Sap(80000002, "GRUPA0001", 800), Sap(80000003, "BRAK00001", 100), Hip(30000004, "SKLEP0001", 1, 1, 1));

            // SKLEP0002 and SKLEP0003 appear although neither was staged: one comes through the
            // GRUPA0001 groupage mapping, the other from the delivery schedule.
            Assert.Equal(new[] { "BRAK00001", "SKLEP0001", "SKLEP0002", "SKLEP0003" }, model.Customers.Select(c => c.ID).OrderBy(i => i));
            var first = model.Customers.Single(c => c.ID == "SKLEP0001");
            Assert.Equal(80000001, first.Deliveries.Single().DeliveryID);
            // At status 2 the pallets come from PalMD (3), not Pal (2). The weight is the HIP 900
            // rather than the SAP 1200.
            Assert.Equal(3, first.PAL);
            Assert.Equal(900m, first.Weight);
            Assert.Equal(("Sklep SKLEP0001", "Warszawa", "694", "CHILI0001", "CHILI0006", "P1"), (first.Name, first.City, first.WarehouseID, first.LocalXDockID, first.GlobalXDockID, first.PlodInfo.Paczka));
            var groupage = model.Customers.Single(c => c.ID == "SKLEP0002");
            Assert.Equal("GRUPA0001", groupage.TechID);
            Assert.Equal(3, groupage.PAL);
            var scheduled = model.Customers.Single(c => c.ID == "SKLEP0003").Deliveries.Single();
            Assert.Equal((0L, 5, 2500m), (scheduled.DeliveryID, scheduled.PAL, scheduled.Weight));
            using (var db = new LocalDB())
            {
                Assert.Empty(db.DaneSAPs);
                // A ship-to missing from master data still becomes a customer, but an error row
                // naming it is written.
                Assert.Equal(new[] { "BRAK00001" }, db.Errors.Where(e => e.Description == "W tabeli GeneralMd brakuje tego klienta").Select(e => e.Customer));
            }

            // Second load: order 80000001 moves to status 3, delivery 80000003 is not sent again,
            // and SKLEP0003 now gets a real SAP delivery 80000005.
            Load(Sap(80000001, "SKLEP0001", 1200), Hip(80000001, "SKLEP0001", 3, 2, 3), Sap(80000002, "GRUPA0001", 800), Sap(80000005, "SKLEP0003", 1000));
            model.LoadDeliveries();

            // The earlier Customer reference sees the change, so the customer is updated in place.
            // At status 3 the pallets drop to Pal (2), and the changer keeps the old 3.
            Assert.True(first.Deliveries.Single().Changer.HasNumberOfPalletsChanged);
            Assert.Equal((2, 3), (first.PAL, first.Deliveries.Single().Changer.OldNumberOfPallets));
            // A delivery missing from the new load stays in the model, marked cancelled.
            Assert.True(model.Deliveries.Single(d => d.DeliveryID == 80000003).Cancelled);
            // The scheduled delivery object takes over the SAP number, and the customer count
            // stays at 4, so no duplicate customer appears.
            Assert.Equal(80000005, scheduled.DeliveryID);
            Assert.True(scheduled.Changer.WasSAPAdded);
            Assert.Equal(4, model.Customers.Count);

            // klient Teldarel na trasie bez znanego magazynu: xDocki z General MD
            var teldarel = new Customer("SKLEP0001", true, Thursday, "PL0A05");
            Assert.Equal(("CHILI0001", "CHILI0006"), (teldarel.LocalXDockID, teldarel.GlobalXDockID));
            // liść drzewa klientów nie jest równy węzłowi grupy
            Assert.False(new CustomerTree(first.ID, first).Equals(new CustomerTree("PL0D01")));
            // węzeł grupy o tej samej nazwie, z innymi dziećmi, jest odnajdywany w zbiorze
            var plod = new CustomerTree("PL0D01");
            plod.ChildTrees.Add(new CustomerTree(first.ID, first));
            // The lookup succeeds because equality and hashing of group nodes ignore their
            // children here.
            Assert.Contains(plod, new HashSet<CustomerTree> { new CustomerTree("PL0D01") });
        }

        [Fact]
        public void Delivery_pallets_come_from_HIP_merged_or_picked_then_SAP_weight_then_schedule_average()
        {
            using var dpa = new DpaDatabase();
            DpaDatabase.FillMasterData();
            var customer = new Customer("SKLEP0001", false, Thursday);

            // A merged order takes PalMD (5) even at status 3.
            var merged = new Delivery(customer, Hip(80000009, "SKLEP0001", 5, 2, 3, mergingID: 80000001), Thursday);
            Assert.True(merged.IsMerged);
            Assert.Equal(5, merged.PAL);
            // An unmerged order at status 3 uses the picked count Pal (2); at status 1 (next line)
            // it uses PalMD (5).
            Assert.Equal(2, new Delivery(customer, Hip(80000009, "SKLEP0001", 5, 2, 3), Thursday).PAL);
            Assert.Equal(5, new Delivery(customer, Hip(80000009, "SKLEP0001", 5, 2, 1), Thursday).PAL);
            // Without HIP, pallets come from the SAP net weight: 1000 gives 3.
            Assert.Equal(3, new Delivery(customer, Sap(80000009, "SKLEP0001", 1000), Thursday).PAL);
            // With neither SAP nor HIP, the schedule gives 4 pallets and 1600 weight on the plan
            // day and 0 pallets on the next day.
            Assert.Equal((4, 1600m), (new Delivery(customer, Thursday).PAL, new Delivery(customer, Thursday).Weight));
            Assert.Equal(0, new Delivery(customer, Thursday.AddDays(1)).PAL);

            // dostawa bez numeru (z harmonogramu) jest równa dostawie z numerem tego klienta także w Except
            var sap = new Delivery(customer, Sap(80000009, "SKLEP0001", 1000), Thursday);
            // The comparer must treat the numberless schedule delivery as equal to the numbered
            // one, hash included; otherwise Except would keep sap.
            Assert.Empty(new[] { sap }.Except(new[] { new Delivery(customer, Thursday) }, new DeliveryEqualityComparer()));

            // dostawa dodana drugi raz nie jest dodana ani obserwowana drugi raz; zmiana odświeża IsOnRoute i IsBuilt
            var shop = new Customer("SKLEP0004", false, Thursday);
            var sap4 = new Delivery(shop, Sap(80000010, "SKLEP0004", 1000), Thursday);
            shop.AddDelivery(sap4);
            shop.AddDelivery(sap4);
            Assert.Single(shop.Deliveries);
            int changes = 0;
            var names = new List<string>();
            shop.CustomerChanged += (s, e) => changes++;
            shop.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            // The cancel goes through the delivery, yet the owning customer raises CustomerChanged
            // exactly once.
            sap4.CancelDelivery();
            Assert.Equal(1, changes);
            Assert.Contains("IsOnRoute", names);
            Assert.Contains("IsBuilt", names);
        }
    }
}
