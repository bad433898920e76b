/*
 * Prepares the two SQLite databases and a temporary working folder for the loading tests, and
 * removes the folder afterwards. The constructor rebuilds LocalDB.sqlite and MDdb.sqlite next to
 * the test binaries from the repository's DDL scripts, copies the SourceConfigs XML files into
 * app/ and makes app/ the current directory, so relative paths used by the import resolve there.
 * WriteSheet drops master-data workbooks into app/Source/MD, FillMasterData seeds LocalDB
 * directly, and Dispose restores the previous current directory. The current directory and the
 * database files are shared by the whole process, so two instances alive at once would interfere.
 */
using System;
using System.Data.SQLite;
using System.IO;
using ClosedXML.Excel;
using DistributionPlanningAssistant.DWH;
using Tests.Etl;

namespace Tests.Dpa
{
    // Bazy LocalDB i MDdb (pliki SQLite obok programu, z dostarczonego DDL) oraz folder roboczy programu:
    // app/ (bieżący folder, z SourceConfigs) i TransportTelvovik/Source obok niego.
    public sealed class DpaDatabase : IDisposable
    {
        /// <summary>
        /// Read during field initialisation, before the constructor changes the directory, so
        /// Dispose can restore it.
        /// </summary>
        private readonly string previousDirectory = Directory.GetCurrentDirectory();
        /// <summary>
        /// A new GUID per instance keeps each test's folder separate; the path is fixed once and
        /// reused by AppDir and SapDir.
        /// </summary>
        public string Dir { get; } = Path.Combine(Path.GetTempPath(), "dpa-" + Guid.NewGuid().ToString("N"));
        public string AppDir => Path.Combine(Dir, "app");
        public string SapDir => Path.Combine(Dir, "TransportTelvovik", "Source");

        public DpaDatabase()
        {
            foreach (var name in new[] { "LocalDB", "MDdb" })
            {
                // The database files sit in the shared binaries folder, not in Dir, so each
                // instance deletes and rebuilds them; File.Delete does nothing when the file is
                // missing.
                string file = Path.Combine(AppContext.BaseDirectory, name + ".sqlite");
                File.Delete(file);
                // Pooling=false lets disposing the connection release the file, so the next
                // instance can delete it.
                using var connection = new SQLiteConnection("Data Source=" + file + ";Pooling=false");
                connection.Open();
                // The whole DDL script runs as one command; System.Data.SQLite executes each
                // statement in the text in turn.
                new SQLiteCommand(File.ReadAllText(Path.Combine(ArchiveMailTests.RepoRoot(), "001_DistributionPlanningAssistant", "src", "DWH", name + ".sql")), connection).ExecuteNonQuery();
            }
            // Source/MD is where WriteSheet puts workbooks; SapDir is a sibling of app, not inside
            // it.
            Directory.CreateDirectory(Path.Combine(AppDir, "Source", "MD"));
            Directory.CreateDirectory(SapDir);
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "SourceConfigs"), "*.xml", SearchOption.AllDirectories))
            {
                // Keeps the layout under app, e.g. BaseDirectory/SourceConfigs/MD/GeneralMD.xml is
                // copied to app/SourceConfigs/MD/GeneralMD.xml, which is the relative path
                // LoadTests later opens.
                string target = Path.Combine(AppDir, Path.GetRelativePath(AppContext.BaseDirectory, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            // Done last, so a failure in the steps above leaves the current directory unchanged.
            Directory.SetCurrentDirectory(AppDir);
        }

        // Arkusz danych podstawowych: pierwszy wiersz nagłówki, potem wiersze (tekst jako tekst, inne wartości z typem Excela)
        public void WriteSheet(string table, string[] headers, params object[][] rows)
        {
            using var wb = new XLWorkbook();
            var ws = wb.Worksheets.Add(table);
            // Columns follow headers, so every row needs at least headers.Length items; a shorter
            // row throws IndexOutOfRangeException.
            for (int c = 0; c < headers.Length; c++)
            {
                ws.Cell(1, c + 1).Value = headers[c];
                for (int r = 0; r < rows.Length; r++)
                    ws.Cell(r + 2, c + 1).Value = rows[r][c] is string text ? "'" + text : rows[r][c];
            }
            // The name is always table_1.xlsx, so writing the same table again replaces the
            // earlier workbook.
            wb.SaveAs(Path.Combine(AppDir, "Source", "MD", table + "_1.xlsx"));
        }

        // Dane podstawowe LocalDB wspólne dla testów modelu (statyczne bufory Distance/Prices/Stop/RouteVM
        // czytają je raz na cały przebieg): dwa X-docki, czterech klientów trasy PL0D01, grupaż, odległości, cenniki.
        // Czwartek: SKLEP0001..0003 w harmonogramie, SKLEP0004 tylko w poniedziałek.
        public static void FillMasterData()
        {
            // Writes into LocalDB, so it is run after a DpaDatabase has rebuilt that file.
            using var db = new LocalDB();
            db.GeneralMDs.Add(new GeneralMD { ShipToID = "CHILI0001", Name = "Fresh Gliwice", City = "GLIWICE", ZipCode = "44-100", WarehouseID = "694", StaticRoute = "PL0D01", IsXdock = true, TSPID = 20162413, TSPName = "Fresh" });
            db.GeneralMDs.Add(new GeneralMD { ShipToID = "CHILI0006", Name = "Fresh Grodzisk", City = "GRODZISK MAZOWIECKI", ZipCode = "05-825", WarehouseID = "994", StaticRoute = "PL0D01", IsXdock = true, TSPID = 20162413, TSPName = "Fresh" });
            // Per store: id, zip code, delivery day, average delivery size and average pallet
            // weight; SKLEP0002 has its own zip code and a zero weight.
            foreach (var (id, zip, day, size, weight) in new[] { ("SKLEP0001", "00-001", "Thursday", 4L, 400m), ("SKLEP0002", "30-001", "Thursday", 3L, 0m), ("SKLEP0003", "00-001", "Thursday", 5L, 500m), ("SKLEP0004", "00-001", "Monday", 2L, 500m) })
            {
                // TWFrom carries the 30.12.1899 base date while TWTo is a bare time, so both forms
                // are present in the data.
                var md = new GeneralMD { ShipToID = id, Name = "Sklep " + id, City = "Warszawa", ZipCode = zip, WarehouseID = "694", StaticRoute = "PL0D01", LocalXdockID = "CHILI0001", GlobalXdockID = "CHILI0006", TWFrom = "30.12.1899 06:30", TWTo = "14:00", PalAvgWeight = weight, TSPID = 20162413, TSPName = "Fresh", IsXdock = false };
                // The day builds the property name: "Thursday" sets DelThursday to "X" and
                // AvgDelSizeThursday to the size; a day with no such property makes GetProperty
                // return null and SetValue throw.
                typeof(GeneralMD).GetProperty("Del" + day).SetValue(md, "X");
                typeof(GeneralMD).GetProperty("AvgDelSize" + day).SetValue(md, size);
                db.GeneralMDs.Add(md);
                // Each store gets three distances: 300 km from DC 694, 40 km from its local X-dock
                // and 250 km from its global X-dock.
                foreach (var (from, km) in new[] { ("694", 300m), ("CHILI0001", 40m), ("CHILI0006", 250m) })
                    db.DistanceMatrices.Add(new DistanceMatrix { DepartureSapID = from, DestinationSapID = id, Distance = km });
            }
            db.Groupages.Add(new Groupage { ShipToID = "GRUPA0001", TechShipToID = "SKLEP0002" });
            db.MD_PLOD.Add(new MD_PLOD { PLOD = "PL0D01", Paczka = "P1", Region = "Mazowsze", DC = "694" });
            db.CennikFreshes.Add(new CennikFresh { PalFrom = 1, PalTo = 10, DistFrom = 0, DistTo = 100, Price = 50m });
            db.CennikFreshes.Add(new CennikFresh { PalFrom = 1, PalTo = 10, DistFrom = 100, DistTo = 500, Price = 80m });
            // This band sets no Price, unlike the two above.
            db.CennikFreshes.Add(new CennikFresh { PalFrom = 11, PalTo = 33, DistFrom = 0, DistTo = 100 });
            db.CennikKMs.Add(new CennikKM { TSPID = 20162413, TSPName = "Fresh", StartSAP = "694", EndZip = "PL_00-001", ValidFrom = new DateTime(2026, 1, 1), Value = 2.5m });
            // Carrier 111 has two priced periods for the same lane, 3 in 2026 and 9 in 2025, while
            // the Fresh price above has no end date.
            db.CennikKMs.Add(new CennikKM { TSPID = 111, TSPName = "Trans", StartSAP = "694", EndZip = "PL_00-001", ValidFrom = new DateTime(2026, 1, 1), ValidTo = new DateTime(2026, 12, 31), Value = 3m });
            db.CennikKMs.Add(new CennikKM { TSPID = 111, TSPName = "Trans", StartSAP = "694", EndZip = "PL_00-001", ValidFrom = new DateTime(2025, 1, 1), ValidTo = new DateTime(2025, 12, 31), Value = 9m });
            // All rows go in one SaveChanges.
            db.SaveChanges();
        }

        public void Dispose()
        {
            // Restored before the delete, so Dir is no longer the current directory when it is
            // removed.
            Directory.SetCurrentDirectory(previousDirectory);
            // An IOException leaves the folder behind instead of failing the test; the database
            // files next to the binaries are not deleted here.
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
