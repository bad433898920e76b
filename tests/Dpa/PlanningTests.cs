/*
 * Covers session files, TSP price matching, Excel export and checks on the WPF sources. The save
 * test seeds old auto saves with staggered creation times, saves once manually and once
 * automatically, and reads the manual file back with ObjectSerializer. The price test flips one
 * input at a time against a single price row. The Excel test turns a report row into a DataTable,
 * writes it with ReportGenerator and reopens it with ClosedXML. The last three tests read XAML
 * files from the repository located by RepoRoot, plus the compiled resources of the program
 * assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using ClosedXML.Excel;
using DistributionPlanningAssistant.DWH;
using DistributionPlanningAssistant.Model.Model;
using DistributionPlanningAssistant.Model.Session;
using DistributionPlanningAssistant.Reports;
using DistributionPlanningAssistant.Utilities;
using SRTools;

namespace Tests.Dpa
{
    public class PlanningTests
    {
        [Fact]
        public void session_saves_manually_and_automatically_keeps_20_auto_saves_and_loads_back()
        {
            using var dpa = new DpaDatabase();
            Directory.CreateDirectory("ManualSaves");
            Directory.CreateDirectory("AutoSaves");
            // Twenty-two auto saves are seeded, each one hour older than the one before, so the
            // oldest ones are the ones a trimming save should delete.
            for (int i = 0; i < 22; i++)
            {
                File.WriteAllText(Path.Combine("AutoSaves", "auto 01-12-2026 0000" + i.ToString("00") + "_000.dpa"), "");
                File.SetCreationTime(Path.Combine("AutoSaves", "auto 01-12-2026 0000" + i.ToString("00") + "_000.dpa"), DateTime.Now.AddHours(-i - 1));
            }
            var model = new DataModel(new DateTime(2026, 12, 10));

            // The first call is the manual save, named after the plan day; the second writes a new
            // auto save.
            SaveManager.SaveSession(model, true);
            SaveManager.SaveSession(model);

            string manual = Path.Combine("ManualSaves", "10-12-2026.dpa");
            Assert.True(File.Exists(manual));
            // 22 seeded files plus one new file leave 21: the new auto save and 20 of the seeded
            // ones.
            Assert.Equal(21, Directory.GetFiles("AutoSaves").Length);
            string auto = Directory.GetFiles("AutoSaves").Select(Path.GetFileName).Single(f => !f.StartsWith("auto 01-12-2026"));
            Assert.Matches(new Regex(@"^auto \d\d-\d\d-\d{4} \d{6}_\d{3}\.dpa$"), auto);
            // Skipping the five characters of the "auto " prefix leaves the ten-character day,
            // which must be today rather than the plan day.
            Assert.Equal(DateTime.Today, Parse.parse2Date(auto.Substring(5, 10)));
            var loaded = new ObjectSerializer<DataModel>().GetSerializedObject(manual);
            Assert.Equal(new DateTime(2026, 12, 10), loaded.PlanForDay);
            Assert.Equal(model.Version, loaded.Version);
        }

        [Fact]
        public void TSP_price_is_found_by_TSP_warehouse_zip_and_date_window()
        {
            var price = new CennikKM { TSPID = 7, StartSAP = "694", EndZip = "00-001", ValidFrom = new DateTime(2026, 12, 1), ValidTo = new DateTime(2026, 12, 31) };
            var tsp = new TSP { TSPID = 7, Warehouse = "694" };

            // The row matches only when the TSP id, the TSP warehouse against StartSAP, the zip
            // code and a date inside ValidFrom..ValidTo all agree. Each of the next three calls
            // breaks exactly one of these.
            Assert.True(price.PriceFinder(tsp, new DateTime(2026, 12, 10), "00-001"));
            Assert.False(price.PriceFinder(new TSP { TSPID = 7, Warehouse = "994" }, new DateTime(2026, 12, 10), "00-001"));
            Assert.False(price.PriceFinder(tsp, new DateTime(2026, 12, 10), "00-002"));
            Assert.False(price.PriceFinder(tsp, new DateTime(2027, 1, 1), "00-001"));
            // A null ValidTo leaves the window open at the end, so the later date matches again.
            price.ValidTo = null;
            Assert.True(price.PriceFinder(tsp, new DateTime(2027, 1, 1), "00-001"));
        }

        [Fact]
        public void report_rows_become_an_excel_table_with_the_asked_formats()
        {
            var rows = new List<ChiliReport> { new ChiliReport { Dzien = "Czw", KodShipTo = "0100200", Data = new DateTime(2026, 12, 10), GodzZal = new DateTime(2026, 12, 10, 5, 30, 0), DataRozladunku = new DateTime(2026, 12, 11), Awizacja = new DateTime(2026, 12, 11, 8, 0, 0) } };
            var table = ListToDataTable.ToDataTable((IList<ChiliReport>)rows, null);
            string file = Path.Combine(Path.GetTempPath(), "chilli-" + Guid.NewGuid().ToString("N") + ".xlsx");

            // Both pairs are keyed 7, and the asserts read width and format back from worksheet
            // column 7, so the keys are 1-based column numbers.
            ReportGenerator.createExcelFile(table, file, "Chilli", null, true,
                new[] { new KeyValuePair<int, double>(7, 20) }, new[] { new KeyValuePair<int, string>(7, "[$-F400]h:mm:ss AM/PM") });

            using var wb = new XLWorkbook(file);
            var ws = wb.Worksheet("Chilli");
            // The table has one DataTable column per ChiliReport property.
            Assert.Equal(typeof(ChiliReport).GetProperties().Length, table.Columns.Count);
            Assert.Equal("GodzZal", ws.Cell(1, 7).GetString());
            // The ship-to code is written as text, so its leading zero survives.
            Assert.Equal("0100200", ws.Cell(2, 8).GetString());
            Assert.Equal(new DateTime(2026, 12, 10, 5, 30, 0), ws.Cell(2, 7).GetDateTime());
            Assert.Equal("[$-F400]h:mm:ss AM/PM", ws.Cell(2, 7).Style.NumberFormat.Format);
            Assert.Equal(20, ws.Column(7).Width);
            // The Excel table is named after the sheet.
            Assert.Equal("Chilli", ws.Tables.Single().Name);
            File.Delete(file);
        }

        [Fact]
        public void start_page_of_App_is_a_page_built_into_the_program()
        {
            string app = Path.Combine(Etl.ArchiveMailTests.RepoRoot(), "001_DistributionPlanningAssistant", "src", "App.xaml");
            string startup = (string)XDocument.Load(app).Root.Attribute("StartupUri");
            // WPF rozwiązuje względny StartupUri od korzenia aplikacji, a strony trzyma jako .baml małymi literami
            string baml = Path.ChangeExtension(startup.TrimStart('/'), ".baml").ToLowerInvariant();
            // Compiled pages sit in the assembly's g.resources. The test lists its keys and
            // expects the start page among them.
            using var stream = typeof(DataModel).Assembly.GetManifestResourceStream("DistributionPlanningAssistant.g.resources");
            var pages = new System.Resources.ResourceReader(stream).Cast<System.Collections.DictionaryEntry>().Select(e => (string)e.Key);
            Assert.Contains(baml, pages);
        }

        [Fact]
        public void every_StaticResource_key_of_a_screen_is_defined_where_the_screen_finds_it()
        {
            string src = Path.Combine(Etl.ArchiveMailTests.RepoRoot(), "001_DistributionPlanningAssistant", "src");
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            var appKeys = XDocument.Load(Path.Combine(src, "App.xaml")).Descendants().Select(e => (string)e.Attribute(x + "Key"));
            // Each screen may use keys declared anywhere in its own file or in App.xaml. The key
            // set is rebuilt per file, so keys of one screen never satisfy another.
            foreach (var file in Directory.GetFiles(src, "*.xaml", SearchOption.AllDirectories).Where(f => !f.Contains("/obj/") && !f.Contains("/bin/")))
            {
                var doc = XDocument.Load(file);
                var keys = doc.Descendants().Select(e => (string)e.Attribute(x + "Key")).Concat(appKeys).ToHashSet();
                // Captures the key after StaticResource up to whitespace or the closing brace. The
                // failure message names the file and the key.
                var used = Regex.Matches(File.ReadAllText(file), @"StaticResource\s+([^}\s]+)\}").Select(m => m.Groups[1].Value);
                Assert.All(used, key => Assert.True(keys.Contains(key), Path.GetFileName(file) + ": " + key));
            }
        }

        [Fact]
        public void stop_cards_bind_only_to_members_of_their_Stop()
        {
            string controls = Path.Combine(Etl.ArchiveMailTests.RepoRoot(), "001_DistributionPlanningAssistant", "src");
            foreach (var file in new[] { "UserControls/MiniOrder.xaml", "UserControls/StopXDock.xaml" })
            {
                // Captures a Binding path written either positionally or with Path=. The lookahead
                // rejects matches followed by a word character, dot or '=', so a binding that
                // opens with another named argument such as Mode= yields nothing.
                var paths = Regex.Matches(File.ReadAllText(Path.Combine(controls, file)), @"\{Binding (?:Path=)?([\w.]+)(?![\w.=])").Select(m => m.Groups[1].Value).ToList();
                Assert.NotEmpty(paths);
                // Walks each dotted path from Stop one property at a time. A missing name yields
                // null, which stays null to the end and fails the check.
                Assert.All(paths, path => Assert.NotNull(path.Split('.').Aggregate(typeof(Stop), (type, name) => type?.GetProperty(name)?.PropertyType)));
            }
        }
    }
}
