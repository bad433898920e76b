using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using log4net;
using System.Runtime.CompilerServices;
using System.Data;
using System.Data.SQLite;
using Logs;

namespace ETL
{
    /// <summary>
    /// Builds SELECT statements over PSA tables using the TechTable mapping from SQLMap to PSA
    /// column. TechTable is read once here, so later changes to it are not seen.
    /// </summary>
    class DataExtract
    {
        //Deklaracja zmiennych
        DataTable techDataTable;    //Tablica połączenia SQLMap - nazwy kolumn w PSA
        string DBPath;              //Ścieżka do BazyDanych, potrzebna do wyciągnięcia nazw kolumn
        string DBName;              //Nazwa bazy danych, potrzebna do wyciągnięcia nazw kolumn
        
        public DataExtract(string DBPath, string DBName)
        {
            this.DBName = DBName;
            this.DBPath = DBPath;

            //Query zwraca wszystkie dane z tabeli techTable
            string queryStr = @"SELECT * FROM TechTable";
            //Zapisujemy całą zawartość tabeli TechTable do techDataTable
            techDataTable = DBManagement.getDataTable(queryStr, DBPath, DBName);
        }

        /// <summary>
        /// Metoda buduje Query o tabeli, zwracanych kolumnach obowiązkowych, opcjonalnych. Domyślnie zwraca tylko te, które mają Status 1
        /// </summary>
        /// <param name="table">Nazwa tabeli, na której iterujemy</param>
        /// <param name="obligatoryColumns">Tablica nazw w SQLMap, z których muszą być odczytywane dane</param>
        /// <param name="optionalColumns">Tablica nazw w SQLMap, z których opcjonalnie mogą być nazwy odczytywane. W przypadku braku nazwy, zwracana jest wartość NULL</param>
        /// <param name="state">Jaki status (DataStatus) brać pod uwagę w trakcie jaki typ danych chcemy otrzymać</param>
        /// <returns>Zapytanie budowane dynamicznie</returns>
        private string BuildSingleSQL(string table, string[] obligatoryColumns, string[] optionalColumns = null, int state = 1)
        {
            // Example: table T with obligatory [ID] mapped to "Id col" gives: SELECT DISTINCT [Id
            // col] as [ID] FROM [T] WHERE DataState = 1. DISTINCT drops repeated rows.
            string SQLString;

            bool firstIteration = true;
            SQLString = "SELECT DISTINCT ";
            string dataPSAField;

            if (obligatoryColumns != null)
            {
                foreach (string SQLMapField in obligatoryColumns)
                {
                    if (firstIteration)
                    {
                        firstIteration = false;
                    }
                    else
                    {
                        SQLString = SQLString + ", ";
                    }

                    // Callers pass only tables from getTableNames, where every obligatory column
                    // has a mapping.
                    SQLString = SQLString + "[" + getPSAFieldName(table, SQLMapField) + "] as [" + SQLMapField + "]";
                }
            }
            firstIteration = true;

            // The separator assumes a non-null obligatoryColumns has at least one entry.
            if (optionalColumns != null && obligatoryColumns != null) { SQLString = SQLString + ", "; }

            if (optionalColumns != null)
            {
                foreach (string SQLMapField in optionalColumns)
                {
                    if (firstIteration)
                    {
                        firstIteration = false;
                    }
                    else
                    {
                        SQLString = SQLString + ", ";
                    }

                    dataPSAField = getPSAFieldName(table, SQLMapField);

                    // An unmapped optional column becomes NULL, so every table yields the same
                    // column list.
                    if (dataPSAField == null)
                    {
                        SQLString = SQLString + "NULL as [" + SQLMapField + "]";
                    }
                    else
                    {
                        SQLString = SQLString + "[" + getPSAFieldName(table, SQLMapField) + "] as [" + SQLMapField + "]";
                    }
                }
            }
            SQLString = SQLString + " FROM [" + table + "] WHERE DataState = " + state.ToString() + Environment.NewLine;

            return SQLString;
        }

        /// <summary>
        /// Metoda SQL UNION, niebędąca używana 
        /// </summary>
        /// <param name="obligatoryColumns">Tablica nazw w SQLMap, z których muszą być odczytywane dane</param>
        /// <param name="optionalColumns">Tablica nazw w SQLMap, z których opcjonalnie mogą być nazwy odczytywane. W przypadku braku nazwy, zwracana jest wartość NULL</param>
        /// <param name="state">Jaki status (DataStatus) brać pod uwagę w trakcie jaki typ danych chcemy otrzymać</param>
        /// <returns></returns>
        [Obsolete]
        public string BuildUnionSQL(string[] obligatoryColumns, string[] optionalColumns = null, int state = 1)
        {
            string[] tableNames = getTableNames(obligatoryColumns);

            if (tableNames.Length > 0)
            {
                List<string> sqls = new List<string>();
                //Wytworzenie zapytań dla tablic:
                foreach (string tableName in tableNames)
                {
                    string sql = BuildSingleSQL(tableName, obligatoryColumns, optionalColumns, state);
                    sqls.Add(sql);
                }

                //Łączymy zapytania w jedno
                var sb = new StringBuilder();
                string UnionSql = " UNION " + Environment.NewLine;
                foreach (string s in sqls)
                {
                    sb.Append(s);
                    sb.Append(UnionSql);
                }
                // Removes the trailing " UNION " after the last query. UNION also drops rows
                // repeated across tables.
                sb.Remove(sb.Length - UnionSql.Length, UnionSql.Length);
                sb.Append(";");

                return sb.ToString();
            }
            else
            {
                return string.Empty;
            }
        }


        public List<string> GetSingleSQLsList(string[] obligatoryColumns, string[] optionalColumns = null, int state = 1)
        {
            string[] tableNames = getTableNames(obligatoryColumns);

            if (tableNames.Length > 0)
            {
                List<string> sqls = new List<string>();
                //Wytworzenie zapytań dla tablic:
                foreach (string tableName in tableNames)
                {
                    string sql = BuildSingleSQL(tableName, obligatoryColumns, optionalColumns, state) + ";";
                    sqls.Add(sql);
                }
                return sqls;
            } else
            {
                // Returns null, not an empty list, when no table maps all obligatory columns, so
                // callers must check for null.
                return null;
            }

        }

        /// <summary>
        /// Metoda zwraca table names, jeżeli w jednej bazie danych znajdują się dwie tabele posiadające to samo pole
        /// PSATable ma wartość na podstawie sheet'a z konfiga
        /// </summary>
        /// <param name="columns">Tablica nazw w SQLMap, z których muszą być odczytywane dane</param>
        /// <returns></returns>
        private string[] getTableNames(string[] columns)
        {
            // Counts, per PSA table, how many requested columns it maps. The TechTable key allows
            // one row per pair, so each column counts at most once per table.
            Dictionary<string, int> tables = new Dictionary<string, int>();

            foreach (string s in columns)
            {
                foreach (DataRow row in techDataTable.Rows)
                {
                    String tableNameStr = row["PSATable"].ToString();
                    if (row["SQLMap"].ToString() == s)
                    {
                        if (tables.ContainsKey(tableNameStr))
                        {
                            tables[tableNameStr] += 1;
                        }
                        else
                        {
                            tables.Add(tableNameStr, 1);
                        }
                    }
                }
            }
            List<string> names = new List<string>();
            foreach (KeyValuePair<string, int> kv in tables)
            {
                // Only tables mapping every column qualify. Example: for [A,B], T1 mapping both
                // has count 2 and is kept; T2 mapping only A has count 1 and is skipped.
                if (kv.Value == columns.Length) { names.Add(kv.Key); }
            }
            
            return names.ToArray();
        }

        /// <summary>
        /// Metoda otrzymuje nazwę w SQLMap i nazwę w PSA oraz zwraca nazwę w PSA
        /// </summary>
        /// <param name="PSATableName">nazwa w PSA</param>
        /// <param name="SQLMapColumnName">nazwa w SQLMap</param>
        /// <returns></returns>
        public string getPSAFieldName(string PSATableName, string SQLMapColumnName)
        {
            // Columns are read by position: 0 SQLMap, 1 PSATable, 2 PSAField, the order
            // CreateTechTable uses. The comparison is case-sensitive and the first match wins.
            // Null means no mapping.
            try
            {
                string PSAColumnName = null;
                //Iterujemy po wierszach tablicy 
                foreach (DataRow row in techDataTable.Rows)
                {
                    //Jeżeli pole SQLMap = szukanej nazwie, oraz nazwie tablicy - ustalamy nazwę PSA
                    if (row[0].ToString() == SQLMapColumnName && row[1].ToString() == PSATableName)
                    {
                        return PSAColumnName = row[2].ToString(); //Zwracamy nazwę PSA
                    }
                }
                return PSAColumnName;
            }
            catch
            {
                throw;
            }
        }
    }
}
