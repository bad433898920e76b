/*
 * Integration tests that drive ImportData inside EtlRun folders. Each test writes configs and
 * delimited, fixed-width, Excel or multi-sheet Excel sources, runs a load, then checks PSA tables,
 * stage tables, TechTable, and whether files moved from Source to Archive. Headers, SqlMap and
 * Keys describe three loaded columns. The delimited and Excel sources also carry a fourth column,
 * Uwagi, which DataColumns drops. In the failure cases the file stays in Source and its table
 * stays empty, while other sources in the same run still load.
 */
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using ETL;

namespace Tests.Etl
{
    public class SourceTests
    {
        /// <summary>
        /// Headers, SqlMap and Keys line up entry by entry; only Zamowienie (OrderID) is a key.
        /// </summary>
        internal static readonly string[] Headers = { "Zamowienie", "Odbiorca", "Palety" };
        internal static readonly string[] SqlMap = { "OrderID", "ShipToID", "Pal" };
        internal static readonly bool[] Keys = { true, false, false };
        /// <summary>
        /// One flag per file column. The third is false, so Uwagi is skipped and the four file
        /// columns map onto the three headers.
        /// </summary>
        internal const string DelimitedSpecific = "<Separator>;</Separator><DataColumns><Column>true</Column><Column>true</Column><Column>false</Column><Column>true</Column></DataColumns>";

        /// <summary>
        /// ReportDate comes from the mask as "&lt;index of *&gt; 8". For "Zamowienia_*.csv" that is
        /// "11 8", the eight digits at position 11 of "Zamowienia_20261210.csv". Params adds a
        /// column Kraj with the value PL, and "#" marks lines that are not data.
        /// </summary>
        private static string Delimited(string name, string table, string mask, bool[] keys = null)
            => EtlRun.Config("FileDelimited", name, table, Headers, SqlMap, keys ?? Keys, mask, DelimitedSpecific,
                reportDate: mask.IndexOf('*') + " 8", parameters: "<ParamSQLMap>Kraj</ParamSQLMap><ParamValue>PL</ParamValue>", notDataLine: "#");

        [Fact]
        public void delimited_file_loads_into_PSA_with_report_date_params_archive_and_TechTable()
        {
            using var run = new EtlRun();
            run.Write("SourceConfigs/Zamowienia.xml", Delimited("Zamowienia", "Zamowienia", "Zamowienia_*.csv"));
            // The "# eksport" line must be skipped as not-data before the header is checked.
            run.Write("Source/Zamowienia_20261210.csv", "# eksport\nZamowienie;Odbiorca;Uwagi;Palety\n1001;0100200;pilne;4\n1002;0100300;;2\n");

            run.Load();

            // Freshly loaded rows are expected with DataState 0, the date taken from the file
            // name, and the parameter value.
            var rows = run.Rows("select Zamowienie, Odbiorca, Palety, ReportDate, Kraj, DataState from Zamowienia order by Zamowienie");
            Assert.Equal(new[] { "1001", "0100200", "4", "20261210", "PL", "0" }, rows[0]);
            Assert.Equal(2, rows.Count);
            // A successful load moves the file from Source into Archive.
            Assert.True(File.Exists(Path.Combine(run.Dir, "Archive", "Zamowienia_20261210.csv")));
            Assert.False(File.Exists(Path.Combine(run.Dir, "Source", "Zamowienia_20261210.csv")));
            // TechTable maps each SQLMap name to its PSA column, including the report date and
            // parameter columns.
            var tech = run.Rows("select SQLMap, PSAField from TechTable where PSATable = 'Zamowienia' order by SQLMap");
            Assert.Contains(new[] { "OrderID", "Zamowienie" }, tech);
            Assert.Contains(new[] { "ReportDate", "ReportDate" }, tech);
            Assert.Contains(new[] { "Kraj", "Kraj" }, tech);
        }

        /// <summary>
        /// Cases in order: the fourth header name differs; a data row has three fields instead of
        /// four; the name is too short to hold 8 characters from position 11.
        /// </summary>
        [Theory]
        [InlineData("Zamowienia_20261210.csv", "Zamowienie;Odbiorca;Uwagi;Bledny\n1001;0100200;;4\n")]   // zły nagłówek
        [InlineData("Zamowienia_20261210.csv", "Zamowienie;Odbiorca;Uwagi;Palety\n1001;0100200;4\n")]    // zła liczba kolumn
        [InlineData("Zamowienia_1.csv", "Zamowienie;Odbiorca;Uwagi;Palety\n1001;0100200;;4\n")]          // nazwa za krótka dla ReportDate
        public void file_failing_its_checks_is_not_loaded_and_not_archived(string file, string content)
        {
            using var run = new EtlRun();
            run.Write("SourceConfigs/Zamowienia.xml", Delimited("Zamowienia", "Zamowienia", "Zamowienia_*.csv"));
            run.Write("Source/" + file, content);

            run.Load();

            Assert.Empty(run.Rows("select * from Zamowienia"));
            Assert.True(File.Exists(Path.Combine(run.Dir, "Source", file)));
        }

        [Fact]
        public void file_that_cannot_be_archived_is_not_loaded_and_stays_for_the_next_run()
        {
            using var run = new EtlRun();
            run.Write("SourceConfigs/Zamowienia.xml", Delimited("Zamowienia", "Zamowienia", "Zamowienia_*.csv"));
            run.Write("Source/Zamowienia_20261210.csv", "Zamowienie;Odbiorca;Uwagi;Palety\n1001;0100200;;4\n");
            // A plain file named Archive stops the archive folder from being created.
            run.Write("Archive", "plik zamiast folderu archiwum");

            run.Load();
            Assert.Empty(run.Rows("select * from Zamowienia"));
            Assert.True(File.Exists(Path.Combine(run.Dir, "Source", "Zamowienia_20261210.csv")));

            // Once the blocking file is gone, the next load takes the file. Single checks that the
            // second load adds no duplicate rows.
            File.Delete(Path.Combine(run.Dir, "Archive"));
            run.Load();
            run.Load();
            Assert.Single(run.Rows("select * from Zamowienia"));
        }

        [Fact]
        public void fixed_width_lines_are_cut_by_start_and_width()
        {
            using var run = new EtlRun();
            // Each entry is "start width": 0 11 covers characters 0–10, 11 9 covers 11–19, and 20
            // 6 covers 20–25. The header line splits exactly into the three headers, and "     4"
            // is expected back as "4". Lines marked "-" are skipped.
            string specific = "<ColumnStartWidth><Column>0 11</Column><Column>11 9</Column><Column>20 6</Column></ColumnStartWidth>";
            run.Write("SourceConfigs/Stala.xml", EtlRun.Config("FileFixWidth", "Stala", "Stala", Headers, SqlMap, Keys, "Stala*.txt", specific, notDataLine: "-"));
            run.Write("Source/Stala1.txt", "Zamowienie Odbiorca Palety\n--------------------------\n1001       0100200       4\n1002       0100300      12\n");

            run.Load();

            Assert.Equal(new[] { new[] { "1001", "0100200", "4" }, new[] { "1002", "0100300", "12" } },
                run.Rows("select Zamowienie, Odbiorca, Palety from Stala order by Zamowienie"));
        }

        /// <summary>
        /// Each sheet gets a header row and two data rows. The keys are the sheet name plus "-1" or
        /// "-2", so results show which sheet was read. Odbiorca is written with a leading
        /// apostrophe and is expected back as "0100200", leading zero kept.
        /// </summary>
        private static void WriteWorkbook(string path, params string[] sheetNames)
        {
            using var wb = new XLWorkbook();
            foreach (var sheet in sheetNames)
            {
                var ws = wb.Worksheets.Add(sheet);
                ws.Cell(1, 1).Value = "Zamowienie"; ws.Cell(1, 2).Value = "Odbiorca"; ws.Cell(1, 3).Value = "Uwagi"; ws.Cell(1, 4).Value = "Palety";
                ws.Cell(2, 1).Value = sheet + "-1"; ws.Cell(2, 2).Value = "'0100200"; ws.Cell(2, 4).Value = 4;
                ws.Cell(3, 1).Value = sheet + "-2"; ws.Cell(3, 2).Value = "'0100300"; ws.Cell(3, 3).Value = "x"; ws.Cell(3, 4).Value = 2;
            }
            wb.SaveAs(path);
        }

        /// <summary>
        /// The same column flags as the delimited sources, without a separator.
        /// </summary>
        private const string ExcelColumns = "<DataColumns><Column>true</Column><Column>true</Column><Column>false</Column><Column>true</Column></DataColumns>";

        [Theory]
        [InlineData(null, "Pierwszy")]
        [InlineData("Drugi", "Drugi")]
        public void excel_source_reads_first_sheet_or_named_sheet(string sheetName, string expectedSheet)
        {
            using var run = new EtlRun();
            // With no SheetName the first sheet, Pierwszy, is expected to be read.
            string specific = ExcelColumns + (sheetName == null ? "" : "<SheetName>" + sheetName + "</SheetName>") + "<InteropAllowed>false</InteropAllowed>";
            run.Write("SourceConfigs/Excel.xml", EtlRun.Config("FileExcel", "Excel", "Excel", Headers, SqlMap, Keys, "Excel*.xlsx", specific));
            WriteWorkbook(Path.Combine(run.Dir, "Source", "Excel1.xlsx"), "Pierwszy", "Drugi");

            run.Load();

            Assert.Equal(new[] { new[] { expectedSheet + "-1", "0100200", "4" }, new[] { expectedSheet + "-2", "0100300", "2" } },
                run.Rows("select Zamowienie, Odbiorca, Palety from Excel order by Zamowienie"));
        }

        [Fact]
        public void multi_sheet_family_splits_sheets_loads_each_and_merges()
        {
            using var run = new EtlRun();
            // Two configs, Arkusz1 and Arkusz2, share the mask Regiony*.xlsx and merge into Razem.
            WriteFamily(run, "Arkusz", "Razem", "Regiony*.xlsx");
            WriteWorkbook(Path.Combine(run.Dir, "Source", "Regiony.xlsx"), "Region1", "Region2");

            var importData = run.Load();

            // Razem holds the rows of both sheets, Arkusz1 has been dropped, and the workbook is
            // archived once.
            Assert.Equal(new[] { "Region1-1", "Region1-2", "Region2-1", "Region2-2" }, run.Rows("select Zamowienie from Razem order by Zamowienie").Select(r => r[0]));
            Assert.Empty(run.Rows("select * from Arkusz1"));
            Assert.Equal(new[] { "Regiony.xlsx" }, Directory.GetFiles(Path.Combine(run.Dir, "Archive")).Select(Path.GetFileName));
            Assert.Empty(Directory.GetFiles(Path.Combine(run.Dir, "Source")));
            // After the TechTable update, the merged table is expected among the tables found by
            // SQL map, with all 4 rows.
            Assert.Equal(4, importData.getDataFromPSAinManyDataTables(SqlMap, null, 0).Single(t => t.TableName == "Razem").Rows.Count);
        }

        [Fact]
        public void sheet_failing_its_checks_stops_the_merge_but_not_the_run()
        {
            using var run = new EtlRun();
            WriteFamily(run, "Blad", "BledyRazem", "Bledy*.xlsx");
            string workbook = Path.Combine(run.Dir, "Source", "Bledy.xlsx");
            WriteWorkbook(workbook, "Region1", "Region2");
            using (var wb = new XLWorkbook(workbook))
            {
                // Both Region2 rows now share the key Region2-1.
                wb.Worksheet("Region2").Cell(3, 1).Value = "Region2-1";  // zdublowany klucz
                wb.Save();
            }
            run.Write("SourceConfigs/Zamowienia.xml", Delimited("Zamowienia", "Zamowienia", "Zamowienia_*.csv"));
            run.Write("Source/Zamowienia_20261210.csv", "Zamowienie;Odbiorca;Uwagi;Palety\n1001;0100200;;4\n");

            run.Load();

            // Blad1 loads. Blad2 fails its key check, so no merge runs, while the unrelated
            // Zamowienia source still loads.
            Assert.Equal(2, run.Rows("select * from Blad1").Count);
            Assert.Empty(run.Rows("select * from Blad2"));
            Assert.Empty(run.Rows("select * from BledyRazem"));
            Assert.Single(run.Rows("select * from Zamowienia"));
        }

        // Rodzina arkuszy Region1/Region2 jednego skoroszytu: konfiguracje <member>1/<member>2 łączone do tabeli merged
        private static void WriteFamily(EtlRun run, string member, string merged, string mask)
        {
            // Four query files: create the merged table, append both member tables to it, drop the
            // members and their stage tables, and point their TechTable rows at the merged table.
            run.Write("Queries/create.sql", "create table " + merged + " (Zamowienie nvarchar, Odbiorca nvarchar, Palety nvarchar, PSA_TIMESTAMP datetime, DataState int)");
            run.Write("Queries/append.sql", "insert into " + merged + " select Zamowienie, Odbiorca, Palety, PSA_TIMESTAMP, DataState from " + member + "1 union all select Zamowienie, Odbiorca, Palety, PSA_TIMESTAMP, DataState from " + member + "2");
            run.Write("Queries/drop.sql", "drop table " + member + "1; drop table " + member + "2; drop table stage" + member + "1; drop table stage" + member + "2");
            run.Write("Queries/tech.sql", "update or ignore TechTable set PSATable = '" + merged + "' where PSATable in ('" + member + "1', '" + member + "2')");
            string merge = "<MergeType>Merge</MergeType><Merge><CreateTableQueryPath>Queries/create.sql</CreateTableQueryPath><AppendTableQueryPath>Queries/append.sql</AppendTableQueryPath>"
                + "<DropSmallTablesQueryPath>Queries/drop.sql</DropSmallTablesQueryPath><UpdateTechTableQueryPath>Queries/tech.sql</UpdateTechTableQueryPath><MergedTableName>" + merged + "</MergedTableName></Merge>";
            // One config per sheet, both with the same mask and the same Merge block.
            foreach (var n in new[] { "1", "2" })
            {
                string specific = ExcelColumns + "<SheetName>Region" + n + "</SheetName><InteropAllowed>false</InteropAllowed>" + merge;
                run.Write("SourceConfigs/" + member + n + ".xml", EtlRun.Config("FileMultiSheetExcel", member + n, member + n, Headers, SqlMap, Keys, mask, specific));
            }
        }

        [Fact]
        public void config_failing_the_schema_or_repeating_a_PSA_table_is_skipped()
        {
            using var run = new EtlRun();
            run.Write("SourceConfigs/A.xml", Delimited("A", "Wspolna", "A_*.csv"));
            run.Write("SourceConfigs/B.xml", Delimited("B", "Wspolna", "B_*.csv"));
            // C has no ArchivePath and should fail the schema. A and B share the PSA table
            // Wspolna, so exactly one of them is kept. E's XML comments must not cause a
            // rejection, which leaves 3 sources.
            run.Write("SourceConfigs/C.xml", Delimited("C", "TabelaC", "C_*.csv").Replace("<ArchivePath>Archive/</ArchivePath>", ""));
            run.Write("SourceConfigs/D.xml", Delimited("D", "TabelaD", "D_*.csv"));
            run.Write("SourceConfigs/E.xml", Delimited("E", "TabelaE", "E_*.csv")
                .Replace("<DataColumns>", "<DataColumns><!-- Uwagi pomijane -->").Replace("<KeyColumns>", "<KeyColumns><!-- klucz -->"));

            // Only reads the configs; nothing is loaded.
            var sources = new ImportData().GetImportSourceListToDisplay().Select(s => s.SourceName);

            Assert.Equal(3, sources.Count());
            Assert.Contains("D", sources);
            Assert.Contains("E", sources);
            Assert.True(sources.Contains("A") ^ sources.Contains("B"));
        }

        [Theory]
        [InlineData("1001;0100200;;4\n1001;0100300;;2\n")]  // zdublowany klucz
        [InlineData("1001;0100200;;4\n;0100300;;2\n")]      // pusty klucz
        public void duplicate_or_empty_key_stops_the_load_to_PSA(string data)
        {
            using var run = new EtlRun();
            run.Write("SourceConfigs/Zamowienia.xml", Delimited("Zamowienia", "Zamowienia", "Zamowienia_*.csv"));
            run.Write("Source/Zamowienia_20261210.csv", "Zamowienie;Odbiorca;Uwagi;Palety\n" + data);

            run.Load();

            Assert.Empty(run.Rows("select * from Zamowienia"));
            // Both rows reach the stage table even though the key check keeps them out of the PSA
            // table.
            Assert.Equal(2, run.Rows("select * from stageZamowienia").Count);
        }

        [Fact]
        public void library_calls_mark_sources_read_by_SQL_map_set_state_and_delete_PSA()
        {
            using var run = new EtlRun();
            run.Write("SourceConfigs/A.xml", Delimited("A", "TabelaA", "A_*.csv"));
            run.Write("SourceConfigs/B.xml", Delimited("B", "TabelaB", "B_*.csv"));
            run.Write("Source/A_20261210.csv", "Zamowienie;Odbiorca;Uwagi;Palety\n1;0100200;;4\n");
            run.Write("Source/B_20261210.csv", "Zamowienie;Odbiorca;Uwagi;Palety\n2;0100300;;2\n");

            var importData = new ImportData();
            var sources = importData.GetImportSourceListToDisplay();
            // After B is unticked and MarkSelectedConfigs runs, only A loads and B's file stays in
            // Source.
            sources.Single(s => s.SourceName == "B").toImport = false;
            importData.MarkSelectedConfigs(sources);
            importData.LoadDataToPSA();

            Assert.True(File.Exists(Path.Combine(run.Dir, "Source", "B_20261210.csv")));
            // Only TabelaA is expected. Its row holds the OrderID and Pal values, then DBNull for
            // the name Brak given in the second list.
            var tables = importData.getDataFromPSAinManyDataTables(new[] { "OrderID", "Pal" }, new[] { "Brak" }, 0);
            Assert.Equal("TabelaA", Assert.Single(tables).TableName);
            Assert.Equal(new object[] { "1", "4", System.DBNull.Value }, tables[0].Rows[0].ItemArray);

            // Rows in state 0 move to state 1, so a state-0 query comes back empty and a state-1
            // query finds the row.
            importData.SetPSAStatus(0, 1);
            Assert.Empty(importData.getDataFromPSAinManyDataTables(new[] { "OrderID" }, null, 0)[0].Rows.Cast<object>());
            Assert.Single(importData.getDataFromPSAinManyDataTables(new[] { "OrderID" }, null, 1)[0].Rows.Cast<object>());
            Assert.Single(importData.getDataFromPSA(new[] { "OrderID" }).Rows.Cast<object>());
            // Changes state from 1 to 2 for one table only, then checks the value directly in
            // SQLite.
            importData.SetPSAStatusForSingleTable(1, 2, "TabelaA");
            Assert.Equal("2", run.Rows("select DataState from TabelaA").Single()[0]);

            importData.deletePSADB();
            Assert.False(File.Exists(run.PsaFile));

            // bez folderu konfiguracji nie ma źródeł do zaznaczenia
            Directory.Delete(Path.Combine(run.Dir, "SourceConfigs"), true);
            // With no config folder these calls are expected to complete without throwing; nothing
            // else is asserted.
            var noSources = new ImportData();
            noSources.MarkSelectedConfigs(noSources.GetImportSourceListToDisplay());
            noSources.MarkClickedConfigs(noSources.GetImportSourceListToDisplay());
            noSources.LoadDataToPSA();
        }
    }
}
