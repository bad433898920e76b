/*
 * Gives each ETL test an isolated working folder: a new temp folder becomes the process's current
 * directory, and Dispose restores the old directory and deletes the folder. Tests put source
 * configs and source files into it with Write, start a load with Load, and read PSA tables back
 * with Rows or EtlRunRows.Single. Config builds one source config XML string. The current
 * directory is shared by the whole process, so runs must not overlap, and the assembly attribute
 * in ParseTests turns off parallel test execution.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using ETL;

namespace Tests.Etl
{
    // Folder roboczy jednego przebiegu ETL: ETLConfig.xml (obok programu) wskazuje SourceConfigs/ i PSA/PSA.sqlite
    // względem bieżącego folderu, więc test przechodzi do świeżego folderu tymczasowego.
    public sealed class EtlRun : IDisposable
    {
        /// <summary>
        /// Captured by the field initializer, before the constructor changes the directory, so
        /// Dispose can go back to it.
        /// </summary>
        private readonly string previousDirectory = Directory.GetCurrentDirectory();
        /// <summary>
        /// A new GUID-named folder under the temp path for each instance, so runs never see each
        /// other's files.
        /// </summary>
        public string Dir { get; } = Path.Combine(Path.GetTempPath(), "etl-" + Guid.NewGuid().ToString("N"));

        public EtlRun()
        {
            Directory.CreateDirectory(Path.Combine(Dir, "SourceConfigs"));
            Directory.CreateDirectory(Path.Combine(Dir, "Source"));
            // The directory changes only after both folders exist, so relative paths the ETL code
            // resolves from here land inside Dir.
            Directory.SetCurrentDirectory(Dir);
        }

        public string PsaFile => Path.Combine(Dir, "PSA", "PSA.sqlite");

        public void Write(string relativePath, string text)
        {
            // Creates intermediate folders for paths such as "Queries/create.sql". For a bare name
            // such as "Archive", the directory is Dir itself and a plain file is written.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Dir, relativePath)));
            File.WriteAllText(Path.Combine(Dir, relativePath), text);
        }

        public ImportData Load()
        {
            // Each call uses a new ImportData, so repeated loads start from a fresh instance.
            var importData = new ImportData();
            importData.LoadDataToPSA();
            return importData;
        }

        public List<string[]> Rows(string sql)
        {
            var rows = new List<string[]>();
            // With no PSA file yet the result is an empty list, so tests can assert Empty when a
            // load never created the database.
            if (!File.Exists(PsaFile))
                return rows;
            // Pooling=false keeps a pool from holding the file after the using block, so Dispose
            // can delete the folder.
            using (var connection = new SQLiteConnection("Data Source=" + PsaFile + ";Pooling=false"))
            {
                connection.Open();
                // For "select * from X ..." the table name runs from character 14 to the next
                // space: "select * from Zamowienia" gives "Zamowienia". A missing table returns no
                // rows instead of a SQLite error. Other query shapes run unchecked.
                if (sql.StartsWith("select * from ") && !TableExists(connection, sql.Substring(14).Split(' ')[0]))
                    return rows;
                using (var reader = new SQLiteCommand(sql, connection).ExecuteReader())
                {
                    while (reader.Read())
                        rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? null : reader.GetValue(i).ToString()).ToArray());
                }
            }
            return rows;
        }

        private static bool TableExists(SQLiteConnection connection, string table)
        {
            // Looks up the exact name in sqlite_master, passed as a parameter.
            var cmd = new SQLiteCommand("select count(*) from sqlite_master where type='table' and name=@n", connection);
            cmd.Parameters.AddWithValue("@n", table);
            return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
        }

        // Konfiguracja źródła w kolejności elementów ze schematu XMLSchema
        public static string Config(string type, string name, string table, string[] headers, string[] sqlMap, bool[] keys,
            string sourceMask, string specific, bool hasHeader = true, string reportDate = null, string parameters = null,
            string notDataLine = null, string download = "DEFAULT", string unpack = "DEFAULT")
        {
            string list(IEnumerable<string> values) => string.Concat(values.Select(v => "<Column>" + v + "</Column>"));
            // "X|rest" gives <KindType>X</KindType> followed by rest as raw XML; "DEFAULT" gives
            // only <DownloadType>DEFAULT</DownloadType>.
            string block(string kind, string value) => "<" + kind + "Type>" + value.Split('|')[0] + "</" + kind + "Type>" + (value.Contains('|') ? value.Split('|')[1] : "");
            // Elements go out in a fixed order. Params, ReportDate and NotDataLine are left out
            // when null. NbrColumns is the header count, and UpdateCheckColumns has one false per
            // key flag. specific is appended raw at the end.
            return "<Source><SourceType>" + type + "</SourceType><SourceConfig" + type + ">"
                + "<Name>" + name + "</Name>"
                + (parameters == null ? "" : "<Params>" + parameters + "</Params>")
                + "<NbrColumns>" + headers.Length + "</NbrColumns>"
                + "<KeyColumns>" + list(keys.Select(k => k ? "true" : "false")) + "</KeyColumns>"
                + "<UpdateCheckColumns>" + list(keys.Select(k => "false")) + "</UpdateCheckColumns>"
                + "<ColumnSQLMap>" + list(sqlMap) + "</ColumnSQLMap>"
                + "<PSATargetTbl>" + table + "</PSATargetTbl>"
                + "<ArchivePath>Archive/</ArchivePath>"
                + (reportDate == null ? "" : "<ReportDate>" + reportDate + "</ReportDate>")
                + "<HasHeader>" + (hasHeader ? "true" : "false") + "</HasHeader>"
                + "<HeaderPattern>" + list(headers) + "</HeaderPattern>"
                + "<SourcePath>Source/</SourcePath><SourceFileMask>" + sourceMask + "</SourceFileMask>"
                + (notDataLine == null ? "" : "<NotDataLine><Line>" + notDataLine + "</Line></NotDataLine>")
                + "<OpenFileManual>false</OpenFileManual>"
                + block("Download", download)
                + block("Unpack", unpack)
                + specific
                + "</SourceConfig" + type + "></Source>";
        }

        public void Dispose()
        {
            // Restored first, so the run folder is no longer the current directory when it is
            // deleted.
            Directory.SetCurrentDirectory(previousDirectory);
            // An IOException leaves the folder in temp instead of failing the test.
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}

namespace Tests.Etl
{
    /// <summary>
    /// Queries any SQLite file by path, with no EtlRun instance and no table-existence check.
    /// </summary>
    public static class EtlRunRows
    {
        // Pierwsza kolumna pierwszego wiersza zapytania na pliku SQLite
        public static string Single(string file, string sql)
        {
            using var connection = new System.Data.SQLite.SQLiteConnection("Data Source=" + file + ";Pooling=false");
            connection.Open();
            // With no rows ExecuteScalar gives null, and the ?. passes that null on instead of
            // throwing.
            return new System.Data.SQLite.SQLiteCommand(sql, connection).ExecuteScalar()?.ToString();
        }
    }
}
