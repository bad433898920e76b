/*
 * End-to-end xUnit tests of the loading paths: master-data workbooks through the PSA staging
 * database into MDdb, SAP/HIP CSV exports into LocalDB, and the customer sync from MDdb into
 * LocalDB. Each test builds a fresh DpaDatabase, writes source files into its folders and runs the
 * calls the import tiles make: ImportData marks and stages a source, then a SwitchAndLoad class
 * moves it to the target database. Checks cover target rows, PSA DataState values and tile
 * statistics. The failure cases corrupt a file, add a trigger or drop a table and check that
 * existing target rows survive. CurrentCulture and the SynchronizationContext are switched for
 * some steps and restored by hand.
 */
using System;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using DistributionPlanningAssistant.DWH;
using DistributionPlanningAssistant.Model.LoadInterface;
using ETL;
using ImportWindow;

namespace Tests.Dpa
{
    public class LoadTests
    {
        /// <summary>
        /// Order matters: WriteSheet fills columns by position, so ValidFrom is index 12 and Value
        /// index 14 in the rows below.
        /// </summary>
        private static readonly string[] CennikKMHeaders = { "TSPID", "TSPName", "Channel", "VehicleSize", "StartSAP", "StartZip", "EndZip", "End", "LastEditDate", "LastValidFrom", "LastValidTo", "LastValue", "ValidFrom", "ValidTo", "Value", "ChangedBy" };
        private static readonly string[] DistanceHeaders = { "DepartureSapID", "DepartureID", "DepartureAddress", "DepartureZipCode", "DepartureCity", "DestinationSapID", "DestinationID", "DestinationAddress", "DestinationZipCode", "DestinationCity", "Distance", "ChangedBy", "LastChangeDate" };

        // Kafelek danych podstawowych: plik -> PSA (TileOperations.ProcessData) -> MDSwitchAndLoad -> MDdb
        private static void LoadMD(string table)
        {
            var importData = new ImportData("ETLConfigMD.xml");
            // Only the source whose SourceName equals the table is marked, so only that table is
            // staged.
            importData.MarkClickedConfigs(importData.GetImportSourceListToDisplay().Where(s => s.SourceName == table).ToList());
            importData.LoadDataToPSA();
            using var db = new MDdb();
            // The switch step gets a new ImportData built from the same config, while LoadLocal
            // passes the instance that staged the data.
            new MDSwitchAndLoad().SwitchAndLoad(table, db, new ImportData("ETLConfigMD.xml"));
        }

        [Fact]
        public void master_data_files_load_into_MDdb_with_cleaning_and_replace_old_rows()
        {
            using var dpa = new DpaDatabase();
            var culture = CultureInfo.CurrentCulture;
            // Set before writing and loading so both run under pl-PL; restored after the three
            // loads.
            CultureInfo.CurrentCulture = new CultureInfo("pl-PL");
            // komórki zapisane przez Excela z typem: liczba, data, godzina, prawda/fałsz
            dpa.WriteSheet("CennikKM", CennikKMHeaders, new object[] { "20162413", "Fresh", "FRESH", "33", "0694", "41-500", "00-001", "Warszawa", "", "", "", "", new DateTime(2026, 1, 1), "", 2.5, "jan" });
            dpa.WriteSheet("DistanceMatrix", DistanceHeaders, new object[] { "0694", "694", "", "", "Chorzow", "0100200", "", "", "00-001", "Warszawa", 290.5, "jan", new DateTime(2026, 12, 1) });
            // Headers come from the copied config's HeaderPattern elements, so the sheet has
            // exactly the columns, in the order, that the import expects.
            var generalHeaders = XDocument.Load(Path.Combine("SourceConfigs", "MD", "GeneralMD.xml")).Descendants("HeaderPattern").Elements().Select(e => e.Value).ToArray();
            // Every column starts blank; only the five cells set below carry values, and the tuple
            // asserted later checks them in the same order.
            var general = generalHeaders.Select(h => (object)"").ToArray();
            general[5] = "0100200";
            // 30.12.1899 is Excel's day zero, so this cell holds a time of day only; it is
            // expected back as the text "30.12.1899 07:15:00".
            general[14] = new DateTime(1899, 12, 30, 7, 15, 0);
            general[26] = 3.0;
            general[31] = 80.5;
            general[33] = true;
            dpa.WriteSheet("GeneralMD", generalHeaders, general);

            LoadMD("CennikKM");
            LoadMD("DistanceMatrix");
            LoadMD("GeneralMD");
            CultureInfo.CurrentCulture = culture;

            using (var db = new MDdb())
            {
                var customer = db.GeneralMDs.Single();
                // The double 3.0 is expected as the long 3 and 80.5 as the decimal 80.5m, so the
                // load converts Excel numbers to the column types.
                Assert.Equal(("0100200", "30.12.1899 07:15:00", 3L, 80.5m, true), (customer.ShipToID, customer.TWFrom, customer.AvgDelSizeThursday, customer.PalAvgWeight, customer.IsXdock));
                var price = db.CennikKMs.Single();
                Assert.Equal("694", price.StartSAP);
                Assert.Equal(2.5m, price.Value);
                Assert.Equal(new DateTime(2026, 1, 1), price.ValidFrom);
                // The load stamps each target row with PSA_TIMESTAMP.
                Assert.NotNull(price.PSA_TIMESTAMP);
                var distance = db.DistanceMatrices.Single();
                Assert.Equal("694", distance.DepartureSapID);
                Assert.Equal(290.5m, distance.Distance);
                Assert.Equal(new DateTime(2026, 12, 1), distance.LastChangeDate);
            }
            // After a successful switch every staged CennikKM row has DataState "2", unlike the
            // "0" of the rejected row in the next test.
            Assert.Equal("2", Etl.EtlRunRows.Single(Path.Combine(dpa.AppDir, "PSA", "PSAMD.sqlite"), "select distinct DataState from CennikKM"));

            // A second load with two all-text rows; the assertion below shows the earlier 00-001
            // row is replaced, not kept alongside them.
            dpa.WriteSheet("CennikKM", CennikKMHeaders,
                new[] { "1", "A", "", "", "0994", "", "10-100", "", "", "", "", "", "2026-01-01", "", "1", "" },
                new[] { "2", "B", "", "", "994", "", "10-200", "", "", "", "", "", "2026-01-01", "", "1", "" });
            LoadMD("CennikKM");

            using (var db = new MDdb())
                Assert.Equal(new[] { "10-100", "10-200" }, db.CennikKMs.Select(c => c.EndZip).OrderBy(z => z).ToArray());
            var tiles = new CreateTileInfo(new GetContext(typeof(MDdb)), null);
            // The tile statistics read MDdb: 2 rows, loaded today.
            Assert.Equal(2, tiles.getNoRecords("CennikKM"));
            Assert.Equal(DateTime.Today, tiles.getLoadDate("CennikKM").Value.Date);
            // tabela z wierszami z różnych wczytań: data ostatniego wczytania
            using (var db = new MDdb())
            {
                // Rows from two loads, yesterday and today: getLoadDate gives today's date, the
                // latest timestamp.
                db.Groupages.Add(new Groupage { ShipToID = "A", PSA_TIMESTAMP = DateTime.Today.AddDays(-1) });
                db.Groupages.Add(new Groupage { ShipToID = "B", PSA_TIMESTAMP = DateTime.Today });
                db.SaveChanges();
            }
            Assert.Equal(DateTime.Today, tiles.getLoadDate("Groupage"));
        }

        // async void ProcessData oddaje wyjątek do kontekstu synchronizacji (w programie: dyspozytor WPF)
        private sealed class CatchingContext : SynchronizationContext
        {
            public Exception Error;
            public override void Post(SendOrPostCallback d, object state)
            {
                try { d(state); } catch (Exception e) { Error = e; }
            }
        }

        [Fact]
        public void file_failing_its_checks_leaves_the_DWH_table_as_it_was()
        {
            using var dpa = new DpaDatabase();
            dpa.WriteSheet("CennikKM", CennikKMHeaders, new[] { "1", "A", "", "", "694", "", "10-100", "", "", "", "", "", "2026-01-01", "", "1", "" });
            LoadMD("CennikKM");
            // A second file matching the same name pattern that is not a workbook; both files are
            // in the folder for the next load.
            File.WriteAllText(Path.Combine(dpa.AppDir, "Source", "MD", "CennikKM_2.xlsx"), "to nie jest skoroszyt");

            LoadMD("CennikKM");

            using (var db = new MDdb())
                Assert.Equal("10-100", db.CennikKMs.Single().EndZip);

            // zapis do DWH odrzucony przez ograniczenie bazy: stare dane zostają, wiersze PSA czekają na ponowny import
            File.Delete(Path.Combine(dpa.AppDir, "Source", "MD", "CennikKM_2.xlsx"));
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(AppContext.BaseDirectory, "MDdb.sqlite") + ";Pooling=false"))
            {
                connection.Open();
                // The trigger makes SQLite abort any insert into MDdb's CennikKM with a negative
                // Value, so the DWH write fails after staging succeeds.
                new SQLiteCommand("CREATE TRIGGER CennikKMValue BEFORE INSERT ON CennikKM WHEN NEW.Value < 0 BEGIN SELECT RAISE(ABORT, 'Value < 0'); END", connection).ExecuteNonQuery();
            }
            dpa.WriteSheet("CennikKM", CennikKMHeaders, new[] { "2", "B", "", "", "694", "", "10-200", "", "", "", "", "", "2026-01-01", "", "-1", "" });

            // The DbUpdateException from the rejected insert reaches the caller of SwitchAndLoad.
            Assert.Throws<DbUpdateException>(() => LoadMD("CennikKM"));

            using (var db = new MDdb())
                Assert.Equal("10-100", db.CennikKMs.Single().EndZip);
            // The rejected row stays in PSA with DataState "0".
            Assert.Equal("0", Etl.EtlRunRows.Single(Path.Combine(dpa.AppDir, "PSA", "PSAMD.sqlite"), "select DataState from CennikKM where EndZip = '10-200'"));
        }

        // Kafelek danych lokalnych DaneSAP/DaneHIP: plik -> PSA -> LocalSwitchAndLoad -> LocalDB, PSA usunięta
        private static void LoadLocal(string table)
        {
            var importData = new ImportData("ETLConfigLocal.xml");
            importData.MarkClickedConfigs(importData.GetImportSourceListToDisplay().Where(s => s.SourceName == table).ToList());
            importData.LoadDataToPSA();
            using var db = new LocalDB();
            new LocalSwitchAndLoad().SwitchAndLoad(table, db, importData);
        }

        [Fact]
        public void SAP_and_HIP_exports_load_into_LocalDB_and_master_data_syncs_from_MDdb()
        {
            using var dpa = new DpaDatabase();
            // Semicolon-separated; Delivery " 80001234 " is padded with spaces and NetWeight
            // "1.234,5" uses dot thousands and comma decimals, expected as 80001234m and 1234.5m.
            File.WriteAllText(Path.Combine(dpa.SapDir, "Dane_SAP.csv"),
                "Delivery;Route;ShipTo;Name;City;ShippingPoint;NetWeight;DeliveryDate;AcGIDate\n 80001234 ;PL0D01;0100200;Sklep;Warszawa;694;1.234,5;10.12.2026;09.12.2026\n");
            // Quoted fields, Preformatting "Tak" and WarehouseID "Chorzów" are expected as
            // unquoted "Sklep", true and "694".
            File.WriteAllText(Path.Combine(dpa.SapDir, "Dane_HIP.csv"),
                "OrderID;StaticRoute;MergingID;RequestDelDate;ShipToID;Name;City;Address;Preformatting;PalMD;Pal;Weight;Status;Car;CarLayout;OrderType;WarehouseID;OrderTime;CustomerOrderID;OrderDate\n"
                + "\"80001234\";PL0D01;;2026-12-10;0100200;\"Sklep\";Warszawa;Polna 1;Tak;3;2;1234;2;;;ZOR;Chorzów;2026-12-09 10:00:00;Z1;2026-12-09\n");

            LoadLocal("DaneSAP");
            LoadLocal("DaneHIP");

            using (var db = new LocalDB())
            {
                var sap = db.DaneSAPs.Single();
                Assert.Equal(80001234m, sap.Delivery);
                Assert.Equal(1234.5m, sap.NetWeight);
                Assert.Equal(new DateTime(2026, 12, 10), sap.DeliveryDate);
                var hip = db.DaneHIPs.Single();
                Assert.Equal(80001234m, hip.OrderID);
                Assert.Equal("Sklep", hip.Name);
                Assert.True(hip.Preformatting);
                Assert.Equal("694", hip.WarehouseID);
            }
            // PSALocal.sqlite is gone after the local loads, unlike PSAMD.sqlite, which the
            // master-data test reads afterwards.
            Assert.False(File.Exists(Path.Combine(dpa.AppDir, "PSA", "PSALocal.sqlite")));

            using (var md = new MDdb())
            {
                md.GeneralMDs.Add(new GeneralMD { ShipToID = "0100200", Name = "Sklep ALPRO", WarehouseID = "694" });
                md.SaveChanges();
            }
            using (var local = new LocalDB())
            {
                // A local row not present in MDdb; after the sync only the MDdb row remains.
                local.GeneralMDs.Add(new GeneralMD { ShipToID = "stary" });
                local.SaveChanges();
                var tile = new TileInfo { TableName = nameof(GeneralMD) };
                Assert.True(tile.NotIsEditable);
                new SyncFromMDOperations(tile, null, local).ProcessData();
                // ProcessData returns before the sync ends, so the test polls the tile text for up
                // to 10 s; the assertion below runs even if the wait times out.
                SpinWait.SpinUntil(() => tile.Text == "Dane aktualne", 10000);
            }
            using (var db = new LocalDB())
                Assert.Equal("0100200", db.GeneralMDs.Single().ShipToID);

            // MDdb bez tabeli: synchronizacja się nie udaje, a dane lokalne zostają
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(AppContext.BaseDirectory, "MDdb.sqlite") + ";Pooling=false"))
            {
                connection.Open();
                new SQLiteCommand("DROP TABLE GeneralMD", connection).ExecuteNonQuery();
            }
            // Installed before ProcessData so its async void body captures this context and posts
            // its exception to it.
            var context = new CatchingContext();
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            using (var local = new LocalDB())
                new SyncFromMDOperations(new TileInfo { TableName = nameof(GeneralMD) }, null, local).ProcessData();
            // Restored right after the call; the exception still goes to the captured context.
            SynchronizationContext.SetSynchronizationContext(previous);
            SpinWait.SpinUntil(() => context.Error != null, 10000);
            Assert.NotNull(context.Error);
            using (var db = new LocalDB())
                Assert.Equal("0100200", db.GeneralMDs.Single().ShipToID);

            // waga z przecinkiem dziesiętnym także w kulturze, w której separator walut jest inny niż liczb
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("en-DE");
            File.WriteAllText(Path.Combine(dpa.SapDir, "Dane_SAP.csv"),
                "Delivery;Route;ShipTo;Name;City;ShippingPoint;NetWeight;DeliveryDate;AcGIDate\n80001235;PL0D01;0100200;Sklep;Warszawa;694;2.345,5;10.12.2026;09.12.2026\n");
            // Expected 2345.5m, so the weight is read the same way as under the default culture;
            // the earlier SAP row is replaced, leaving a single row.
            LoadLocal("DaneSAP");
            CultureInfo.CurrentCulture = culture;
            using (var db = new LocalDB())
                Assert.Equal(2345.5m, db.DaneSAPs.Single().NetWeight);
        }
    }
}
