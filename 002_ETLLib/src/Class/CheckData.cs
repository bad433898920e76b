/*
 * Validates the rows just loaded into a stage table ("stage" plus the source's PSA target table)
 * before they may move on to the PSA table. The constructor reads the key flags and header names
 * from the import source and keeps the quoted names of the key columns. isNullKeyExist reports
 * rows with an empty key, and isDuplicateDataInStage compares the row count with the number of
 * distinct key tuples. Each public check opens and closes the shared connection itself, so the
 * connection must be closed when either is called; the private counters run only while it is open.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using log4net;
using System.Runtime.CompilerServices;
using Logs;

namespace ETL
{
    class CheckData
    {
        private static ILog log = LogHelper.GetLogger();
        SQLiteConnection DBConnection;
        string TableSource;
        string stageTableSource;
        /// <summary>
        /// Parallel to HeaderPattern: element i is true when header i is part of the record key.
        /// </summary>
        bool[] KeyColumns;
        string[] HeaderPattern;
        bool[] UpdateCheckColumns;
        SOURCE.IImportSource source;
        List<string> keys;

        /// <param name="conn">Uchwyt połączenia z bazą danych</param>
        /// <param name="source">element importu, ze względu na zmienność configów - RAW, ZIP, Excel </param>
        public CheckData(SQLiteConnection conn, SOURCE.IImportSource source)
        {
            this.DBConnection = conn;
            this.source = source;
            this.TableSource = source.getPSATargetTable();
            this.stageTableSource = "stage" + TableSource;
            this.KeyColumns = source.getKeyColumns();
            this.HeaderPattern = new string[source.getHeaderPattern().Length];
            for (int i = 0; i < HeaderPattern.Length; i++)
            {
                // Removes single quotes and wraps the name in double quotes so it can serve as a
                // SQLite identifier, e.g. 'Amount' becomes "Amount".
                HeaderPattern[i] = "\"" + source.getHeaderPattern()[i].Replace("\'", "") + "\"";
            }

            this.UpdateCheckColumns = source.getUpdateCheckColumns();

            // Computed once here; both checks and every query builder below reuse this list of
            // quoted key names.
            keys = ColumnsName(KeyColumns, HeaderPattern);
        }


        /// <summary>
        /// metoda zwraca 1, jeżeli wykryje null w kluczach, albo 0, kiedy warunek jest spełniony
        /// </summary>
        /// <returns></returns>
        public bool isNullKeyExist()
        {
            bool flag = false;

            // Opened here because CountRecords and the command below both need an open connection;
            // it is closed again just before returning.
            DBConnection.Open();

            int countRec = CountRecords();

            // With no key columns there is nothing to test, so the check passes and only the row
            // count is logged.
            if (keys.Count == 0)
            {
                log.Info("\t Sprawdzanie kluczy zakończone powodzeniem. Rekordow jest " + countRec.ToString());
                flag = false;

            } else
            {
                SQLiteCommand command = new SQLiteCommand(
                whereNULLBuilder("SELECT " + this.stageTableSource + ".* FROM " + this.stageTableSource, keys)
                , DBConnection);

                // ExecuteScalar returns null only when the query yields no row, so a non-null
                // result means at least one row has a key equal to the empty string. The same
                // query then runs again as a reader so those rows can be logged.
                if (command.ExecuteScalar() != null)
                {
                    SQLiteDataReader reader = command.ExecuteReader();
                    PrintNullRecords(reader);
                    reader.Close();
                    flag = true;
                }
                else
                {
                    flag = false;
                    log.Info("\t Sprawdzanie kluczy zakończone powodzeniem. Rekordow jest " + countRec.ToString());
                }
            }

            DBConnection.Close();
            return flag;
        }

        public bool isDuplicateDataInStage()
        {
            DBConnection.Open();
            int countRec = CountRecords();
            int countRecDistinct = CountRecordsDistinct();
            DBConnection.Close();
            bool result = true;
            // Equal counts mean every counted row has its own key tuple. For example, 10 rows with
            // 8 distinct key tuples logs 2 duplicates and returns true.
            if (countRec == countRecDistinct)
            {
                result = false;
                log.Info("\t Sprawdzanie duplikatów zakończone powodzeniem.");
            }
            else {
                log.Warn("\t Znaleziono duplikaty danych w liczbie \t" + (countRec - countRecDistinct).ToString());
            }
            return result;
        }

        /// <summary>
        /// Counts non-NULL values of the first header column. When keys exist, only rows where at
        /// least one key is non-empty are counted. The caller must already have opened the
        /// connection.
        /// </summary>
        private int CountRecords()
        {
            SQLiteCommand command = new SQLiteCommand(
                    whereFULLBuilder("SELECT count(" + this.stageTableSource + "." + HeaderPattern[0] + ") FROM " + this.stageTableSource, keys)
                    , DBConnection);

            return Convert.ToInt32(command.ExecuteScalar());
        }

        private int CountRecordsDistinct()
        {
            string selectString = "";
            if (keys.Count > 0)
            {
                int i = 0;
                foreach (string s in keys)
                {
                    if (i == 0) { selectString = stageTableSource + "." + s; } else { selectString = selectString + ", " + stageTableSource + "." + s; }
                    i++;
                }
            } else
            {
                // Without keys this returns the same number as CountRecords, so
                // isDuplicateDataInStage never reports duplicates in that case.
                return CountRecords();
            }

            // Produces e.g. SELECT count("Id") FROM (SELECT DISTINCT stageT."Id", stageT."Date"
            // FROM stageT); which counts the distinct key tuples whose first key is not NULL.
            SQLiteCommand command = new SQLiteCommand(
                    "SELECT count(" + this.keys[0] + ") FROM (SELECT DISTINCT " + selectString + " FROM " + this.stageTableSource + ");"
                    , DBConnection);

            return Convert.ToInt32(command.ExecuteScalar());
        }

        private void PrintNullRecords(SQLiteDataReader reader)
        {
            // Logs a header line of the column names and then one semicolon-separated line per row
            // returned by the reader.
            log.Warn("\t Dane z pliku nie zostaly zaladowane poniewaz brakuje kluczy dla nastepujacych rekordow:");
            string headers = "";
            for (int i = 0; i < reader.FieldCount; i++)
            {
                headers = headers + reader.GetName(i) + ";";
            }
            log.Info(headers);

            while (reader.Read())
            {
                string result = "";
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    result = result + reader.GetString(i) + ";";
                }
                log.Info("\t" + result);

            }
        }

        /// <summary>
        /// Example: keys {true,false,true} with names {"A","B","C"} give ["A","C"]. The names array
        /// must be at least as long as keys.
        /// </summary>
        private List<string> ColumnsName(bool[] keys, string[] names)
        {
            List<string> result = new List<string>();
            for (int i = 0; i < keys.Length; i++)
            {
                if (keys[i]) { result.Add(names[i]); }
            }
            return result;
        }

        /// <summary>
        /// Example: filters ["A","B"] turn "SELECT ... FROM t" into "SELECT ... FROM t WHERE ("A"
        /// ='') OR ("B" ='');". With no filters the SQL is returned unchanged and has no semicolon.
        /// </summary>
        private string whereNULLBuilder(string sql, List<string> filters)
        {
            if (filters.Count > 0)
            {
                sql = sql + " WHERE";
                int i = 0;
                foreach (string s in filters)
                {
                    sql = sql + " (" + s + " =\'\')";
                    if (i < filters.Count - 1)
                    {
                        sql = sql + " OR";
                    }
                    i++;
                }
                sql = sql + ";";
            }
            return sql;
        }

        /// <summary>
        /// Same shape as whereNULLBuilder but with &lt;&gt;'', so the query keeps the rows where
        /// any key is non-empty.
        /// </summary>
        private string whereFULLBuilder(string sql, List<string> filters)
        {
            if (filters.Count > 0)
            {
                sql = sql + " WHERE";
                int i = 0;
                foreach (string s in filters)
                {
                    sql = sql + " (" + s + " <>\'\')";
                    if (i < filters.Count - 1)
                    {
                        sql = sql + " OR";
                    }
                    i++;
                }
                sql = sql + ";";
            }
            return sql;
        }
    }
}
