using System;
using System.Data.SQLite;
using System.IO;
using ClosedXML.Excel;
using Tests.Etl;

namespace Tests.Dpa
{
    // Bazy LocalDB i MDdb (pliki SQLite obok programu, z dostarczonego DDL) oraz folder roboczy programu:
    // app/ (bieżący folder, z SourceConfigs) i TransportTelvovik/Source obok niego.
    public sealed class DpaDatabase : IDisposable
    {
        private readonly string previousDirectory = Directory.GetCurrentDirectory();
        public string Dir { get; } = Path.Combine(Path.GetTempPath(), "dpa-" + Guid.NewGuid().ToString("N"));
        public string AppDir => Path.Combine(Dir, "app");
        public string SapDir => Path.Combine(Dir, "TransportTelvovik", "Source");

        public DpaDatabase()
        {
            foreach (var name in new[] { "LocalDB", "MDdb" })
            {
                string file = Path.Combine(AppContext.BaseDirectory, name + ".sqlite");
                File.Delete(file);
                using var connection = new SQLiteConnection("Data Source=" + file + ";Pooling=false");
                connection.Open();
                new SQLiteCommand(File.ReadAllText(Path.Combine(ArchiveMailTests.RepoRoot(), "001_DistributionPlanningAssistant", "src", "DWH", name + ".sql")), connection).ExecuteNonQuery();
            }
            Directory.CreateDirectory(Path.Combine(AppDir, "Source", "MD"));
            Directory.CreateDirectory(SapDir);
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "SourceConfigs"), "*.xml", SearchOption.AllDirectories))
            {
                string target = Path.Combine(AppDir, Path.GetRelativePath(AppContext.BaseDirectory, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            Directory.SetCurrentDirectory(AppDir);
        }

        // Arkusz danych podstawowych: pierwszy wiersz nagłówki, potem wiersze (tekst)
        public void WriteSheet(string table, string[] headers, params string[][] rows)
        {
            using var wb = new XLWorkbook();
            var ws = wb.Worksheets.Add(table);
            for (int c = 0; c < headers.Length; c++)
            {
                ws.Cell(1, c + 1).Value = headers[c];
                for (int r = 0; r < rows.Length; r++)
                    ws.Cell(r + 2, c + 1).Value = "'" + rows[r][c];
            }
            wb.SaveAs(Path.Combine(AppDir, "Source", "MD", table + "_1.xlsx"));
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(previousDirectory);
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
