/*
 * Loads the tables of an import source into a SQLite file and manages that file's bookkeeping. For
 * each DataTable, SaveSourceToPSA makes sure the file, TechTable and stage table exist. It then
 * empties and refills the stage table and validates it with CheckData. Only when validation passes
 * are the rows copied into the PSA table with a timestamp and DataState 0, and the column mapping
 * is recorded in TechTable. Every helper opens and closes the connection it is given, so each
 * expects that connection closed on entry. setDataState moves rows between DataState values across
 * all tables listed in TechTable, and MultiSheetExcelProcess runs merge queries supplied by a
 * multi-sheet source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using System.Data;
using System.IO;
using log4net;
using System.Runtime.CompilerServices;
using Logs;

namespace ETL
{
    static class DBManagement
    {

        private static ILog log = LogHelper.GetLogger();

        /// <summary>
        /// Lista enumerator zawierający informacje, jaki typ tabeli tworzymy.
        /// </summary>
        private enum TableTypes
        {
            /// <summary>Unknown type</summary>
            none = 0,
            /// <summary>switch type to stage</summary>
            stage = 1,
            /// <summary>switch type to PSA</summary>
            PSA = 2
        }

        //Metoda używana do połączenia z bazą danych SQLite
        private static SQLiteConnection ConnectToDB(string sDBPath, string sDBName)
        {
            try
            {
                // The connection comes back unopened, and callers open it. The in-memory journal
                // and disabled synchronization let SQLite skip disk flushes on commit, which
                // speeds bulk loads at the cost of durability if the process or machine stops
                // mid-write.
                SQLiteConnectionStringBuilder tsConnectionString = new SQLiteConnectionStringBuilder
                {
                    DataSource = Path.Combine(sDBPath, sDBName),            //Ścieżka, Nazwa
                    Version = 3,                                            //Wersja SQLite
                    Pooling = true,                                         //Utrzymanie połączenia otwartego
                    DefaultTimeout = 5000,                                  //After 5 seconds of waiting, throw an exception
                    JournalMode = SQLiteJournalModeEnum.Memory,             //Dziennik transakcji trzymany w pamięci
                    PageSize = 8192,                                        //8Kbyta pagesize
                    CacheSize = 1000000,                                    //1 000 000 stron w cache
                    SyncMode = SynchronizationModes.Off                     //Wyłącza synchronizację zapisu na dysk
                };

                return new SQLiteConnection(tsConnectionString.ConnectionString);
            }

            catch
            {
                // throw; rethrows the same exception with its stack trace unchanged. The same
                // pattern recurs in the helpers below.
                throw;
            }
        }

        //Metoda, która tworzy bazę danych, jeżeli nie istnieje.
        private static void CreateDB(string sDBPath, string sDBName)
        {
            try
            {
                //Sprawdza czy folder bazy danych istnieje. Jeżeli nie - tworzy catalog.
                if (!Directory.Exists(sDBPath))
                {
                    Directory.CreateDirectory(sDBPath);
                    log.Info("Utworzono katalog " + sDBPath + ".");
                }

                // TechTable is created only together with a new file here. SaveSourceToPSA checks
                // for TechTable separately, so an existing file without one still gets it.
                if (!DBExist(sDBPath, sDBName))
                {
                    //Utworzenie pustego pliku sqlite
                    SQLiteConnection.CreateFile(Path.Combine(sDBPath, sDBName));
                    log.Info("Plik bazodanowy zostal utworzony w " + sDBPath + ".");

                    //Połączanie do bazy danych
                    SQLiteConnection sqlDB_Connection = ConnectToDB(sDBPath, sDBName);

                    //Utworzenie tabeli technicznej
                    CreateTechTable(sqlDB_Connection);
                }
            }
            catch
            {
                throw;
            }

        }

        //Metoda sprawdzająca czy baza danych istnieje.
        private static bool DBExist(string sDBPath, string sDBName)
        {
            try
            {
                // Only the file's presence is checked, not whether it is a valid SQLite database.
                if (File.Exists(Path.Combine(sDBPath, sDBName)))
                {
                    log.Debug("Plik bazodanowy istnieje w " + sDBPath + ".");
                    return true;
                }
                else
                {
                    log.Debug("Plik bazodanowy nie istnieje w " + sDBPath + ".");
                    return false;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Metoda tworzy techTable zawsze jeżeli wykryje niewystarczające jej istnienie
        /// </summary>
        /// <param name="sqlDB_Connection">Połączenie z bazą danych</param>
        private static void CreateTechTable(SQLiteConnection sqlDB_Connection)
        {
            try
            {
                string TechTableName = "TechTable";

                //Deklaracja nazw kolumn które będzie zawierać tabela techniczna
                List<string> TechTableColumns = new List<string>() { "SQLMap", "PSATable", "PSAField"};

                //Budowa polecenia create dla tabeli technicznej
                string DBCommand = "create table " + TechTableName + " (";
                // The loop and the lines after it produce "create table TechTable (SQLMap
                // nvarchar, PSATable nvarchar, PSAField nvarchar, PRIMARY KEY (SQLMAP,
                // PSATable))". The key allows one mapping row per source field and PSA table.
                // SQLite identifiers ignore case, so SQLMAP names the SQLMap column.
                foreach (string t in TechTableColumns) { DBCommand += t + " nvarchar, "; }
                DBCommand += "PRIMARY KEY (SQLMAP, PSATable)";
                DBCommand = DBCommand.TrimEnd(',', ' ');
                DBCommand += ")";

                //Execute stworzonego query
                sqlDB_Connection.Open();
                SQLiteCommand DBCommand_SQL = new SQLiteCommand(DBCommand, sqlDB_Connection);
                DBCommand_SQL.ExecuteNonQuery();
                sqlDB_Connection.Close();
                log.Debug("Tabela techniczna zostala utworzona.");
            }
            catch
            {
                // Closing on the error path leaves the connection closed, so the next helper's
                // Open call does not fail. Close on an already closed connection does nothing.
                sqlDB_Connection.Close();
                throw;
            }

        }

        /// <summary>
        /// Metoda aktualizacji tabeli technicznej
        /// </summary>
        private static void UpdateTechTable(SQLiteConnection sqlDB_Connection, List<SOURCE.PSAHeader> lPsaHeaders, string sName)
        {
            try
            {
                //adding timestamp to psaheader collections
                SOURCE.PSAHeader psaTimestamp = new SOURCE.PSAHeader()
                {
                    Header = "'PSA_TIMESTAMP'",
                    SQLMap = "PSA_TIMESTAMP",
                };
                // Adds a temporary header so the PSA_TIMESTAMP column, which CreateDBTable appends
                // to every PSA table, also gets a mapping row. It is removed again after the
                // commit.
                lPsaHeaders.Add(psaTimestamp);


                //Nazwa tabeli ustawiona
                string sTechTable = "TechTable";

                //Połączenie z bazą danych + utworzenie komendy
                sqlDB_Connection.Open();
                DataTable tempDataTable = new DataTable();

                using (var transaction = sqlDB_Connection.BeginTransaction())
                {
                    //Iterujemy po wszystkich nazwach pól. Jeżeli nie istnieje pole SQLMap = SourceNameInDsStructure i PSATable == sName, to zapisuje
                    for (int i = 0; i < lPsaHeaders.Count; i++)
                    {
                        // The "where not exists" guard makes repeated imports of the same table
                        // add no new row and leave an existing PSAField unchanged.
                        SQLiteCommand insertCommand = new SQLiteCommand(
                            "insert into " + sTechTable +
                            " select @sqlMap, @psaTable, @psaField" +
                            " where not exists (select * from " + sTechTable +
                            " where SQLMap = @sqlMap and PSATable = @psaTable);"
                            , sqlDB_Connection);
                        // A null SQLMap or table name is stored as an empty string rather than
                        // NULL.
                        insertCommand.Parameters.AddWithValue("@sqlMap", lPsaHeaders[i].SQLMap ?? string.Empty);
                        insertCommand.Parameters.AddWithValue("@psaTable", sName ?? string.Empty);
                        // PSAField stores the unquoted column name, e.g. header 'PSA_TIMESTAMP'
                        // becomes PSA_TIMESTAMP.
                        insertCommand.Parameters.AddWithValue("@psaField", HeaderName(lPsaHeaders[i].Header));
                        insertCommand.ExecuteNonQuery();
                    }
                    // All inserts for one table commit together, so either the whole mapping is
                    // written or none of it.
                    transaction.Commit();
                    log.Debug("Dane zostaly zapisane do " + sTechTable + ".");
                }
                sqlDB_Connection.Close();
                //Removing psa Timestamp
                lPsaHeaders.Remove(psaTimestamp);
            }
            catch
            {
                sqlDB_Connection.Close();
                throw;
            }
        }

        /// <summary>
        /// Metoda czyści tabelę techniczną z wpisów dotyczących nieistniejących tabel
        /// </summary>
        private static void CleanTechTable(SQLiteConnection sqlDB_Connection, string DBPath, string DBName)
        {
            // TechTable is read through getDataTable, which uses its own connection. The
            // connection passed in must stay closed here because DBTableExist opens and closes it
            // for each name.
            try
            {
                //Pobranie z techniczniej nazw tabel 
                DataTable techTable = DBManagement.getDataTable("select * from TechTable", DBPath, DBName);
                List<string> tableNames = getPSATableNames(techTable);
                //Dla każdej z nich upewniamy, że taka tabela istnieje 
                foreach (string s in tableNames)
                {
                    // Only rows whose PSATable has no match in sqlite_master are deleted. Mappings
                    // of existing tables stay.
                    if (!DBTableExist(sqlDB_Connection, s))
                    {
                        //Jeżeli tabela nie istnieje - usuwamy dane z techTable
                        string CleanTechTableQuery = "delete from TechTable where (PSATable = @psaTable)";

                        //Execute DML
                        sqlDB_Connection.Open();
                        SQLiteCommand DBCommand_SQL = new SQLiteCommand(CleanTechTableQuery, sqlDB_Connection);
                        DBCommand_SQL.Parameters.AddWithValue("@psaTable", s);
                        DBCommand_SQL.ExecuteNonQuery();
                        sqlDB_Connection.Close();
                        log.Debug("Dane dotyczace nieistniejacej w PSA tabeli " + s + " zostaly usuniete z TechTable.");
                    }
                }
            }
            catch
            {
                sqlDB_Connection.Close();
                throw;
            }
        }

        /// <summary>
        /// Example: headers 'A' and 'B' give stage(A, B) and PSA(Record_ID, A, B, PSA_TIMESTAMP,
        /// DataState). Data columns come in the same order in both tables, which InsertStageToPSA
        /// needs for its select null, *.
        /// </summary>
        private static void CreateDBTable(SQLiteConnection sqlDB_Connection, string sDBTableName, TableTypes tableType, List<SOURCE.PSAHeader> psaHeaders)
        {
            //sDBTableName to nazwa tabeli stage lub PSA
            //Ten kod służy do utworzenia tabel stage i PSA
            try
            {
                // Only TableTypes.stage and TableTypes.PSA assign a statement, so for
                // TableTypes.none the query stays null.
                string createTableQuery = null;
                //Pojedynczy query tworzacy tabelę

                if (tableType == TableTypes.stage)
                {
                    createTableQuery = "create table " + sDBTableName + "(";
                    for (int i = 0; i < psaHeaders.Count; i++)
                    {
                        createTableQuery = createTableQuery + QuoteIdentifier(HeaderName(psaHeaders[i].Header)) + " nvarchar, ";
                    }
                    // Removes the ", " left after the last column before the closing parenthesis.
                    createTableQuery = createTableQuery.TrimEnd(',', ' ');
                    createTableQuery = createTableQuery + ")";
                }

                if (tableType == TableTypes.PSA)
                {
                    // Record_ID comes first so that inserting NULL into it lets SQLite assign the
                    // next id.
                    createTableQuery = "create table " + sDBTableName + "(Record_ID integer primary key autoincrement, ";
                    for (int i = 0; i < psaHeaders.Count; i++)
                    {
                        createTableQuery = createTableQuery + QuoteIdentifier(HeaderName(psaHeaders[i].Header)) + " nvarchar, ";
                    }
                    createTableQuery = createTableQuery + "PSA_TIMESTAMP datetime, DataState int)";
                }


                sqlDB_Connection.Open();

                SQLiteCommand DBCommand_SQL = new SQLiteCommand(createTableQuery, sqlDB_Connection);

                DBCommand_SQL.ExecuteNonQuery();
                log.Debug("Utworzono tabele " + sDBTableName + " w bazie danych SQL.");

                sqlDB_Connection.Close();

            }
            catch
            {
                sqlDB_Connection.Close();
                throw;
            }
        }

        //Zwraca nazwę kolumny z nagłówka zapisanego w apostrofach
        private static string HeaderName(string header)
        {
            // A null header yields an empty string.
            if (header == null) { return string.Empty; }
            // The length check keeps a lone quote character from being treated as a quoted name.
            // Example: 'O''Brien' becomes O'Brien, 'A' becomes A, and X is returned unchanged.
            if (header.Length >= 2 && header[0] == '\'' && header[header.Length - 1] == '\'')
            {
                return header.Substring(1, header.Length - 2).Replace("''", "'");
            }
            return header;
        }

        //Zwraca nazwę kolumny jako identyfikator SQLite
        private static string QuoteIdentifier(string name)
        {
            // Embedded double quotes are doubled, e.g. a"b becomes "a""b", so any header text is a
            // valid SQLite identifier.
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        //Metoda służy do załadowania danych do utworzonych wcześniej tabel stage.
        private static void FillDBTable(SQLiteConnection sqlDB_Connection, string sDBTableName, DataTable dTable)
        {
            //Metoda, która służy załadowaniu danych do nowej tabeli
            try
            {
                // Expects the stage table to have been emptied just before, so Fill brings no old
                // rows into dTable and only the source rows are written.
                sqlDB_Connection.Open();

                using (var transaction = sqlDB_Connection.BeginTransaction())
                {
                    using (SQLiteDataAdapter sda = new SQLiteDataAdapter("select * from " + sDBTableName, sqlDB_Connection))
                    {
                        //sda is the SQLiteDataAdapter
                        using (SQLiteCommandBuilder sb = new SQLiteCommandBuilder(sda))
                        {
                            //sb is the SQLiteCommandBuilder
                            sda.Fill(dTable);
                            // Update sends rows whose RowState is Added as INSERT statements that
                            // the command builder derives from the select on the stage table. The
                            // parameters are matched to dTable columns by name.
                            sda.Update(dTable);
                        }
                    }
                    transaction.Commit();
                    log.Debug("Dane z pliku " + dTable.TableName + " zostaly zapisane w " + sDBTableName + ".");
                }
                sqlDB_Connection.Close();
            }
            catch
            {
                sqlDB_Connection.Close();
                throw;
            }
        }

        //Metoda sprawdza czy tabela istnieje w bazie danych
        private static bool DBTableExist(SQLiteConnection sqlDB_Connection, string sDBTableName)
        {
            try
            {

                // collate nocase makes the name comparison case-insensitive, matching how SQLite
                // resolves table names.
                string sqlQuery = @"select * from sqlite_master where type = 'table' and name = @tableName collate nocase";

                sqlDB_Connection.Open();

                SQLiteCommand sqlQueryCommand = new SQLiteCommand(sqlQuery, sqlDB_Connection);
                // The connection is closed again on every path before the method returns.
                sqlQueryCommand.Parameters.AddWithValue("@tableName", sDBTableName ?? string.Empty);
                if (sqlQueryCommand.ExecuteScalar() != null)
                {
                    log.Debug("Tabela " + sDBTableName + " istnieje.");
                    sqlDB_Connection.Close();
                    return true;
                }
                else
                {
                    log.Debug("Tabela " + sDBTableName + " nie istnieje.");
                    sqlDB_Connection.Close();
                    return false;
                }
            }
            catch
            {
                sqlDB_Connection.Close();
                throw;
            }
        }

        private static void DeleteDataInStageTable(string stageDBTableName, SQLiteConnection SQL_Connection)
        {
            try
            {
                SQL_Connection.Open();

                // ExecuteNonQuery returns the number of deleted rows, which is only logged. The
                // table structure stays for the next import.
                int countDeleted = new SQLiteCommand("DELETE FROM " + stageDBTableName + ";", SQL_Connection).ExecuteNonQuery();
                log.Debug("Z tabeli stage " + stageDBTableName + " usunietych zostalo " + countDeleted.ToString() + " poprzednich danych - TO JEST OK :)");

                SQL_Connection.Close();
            }
            catch
            {
                SQL_Connection.Close();
                throw;
            }
        }

        //Metoda służy do wgrania danych ze stage do właściwej tabeli docelowej
        private static void InsertStageToPSA(SQLiteConnection sqlDB_Connection, string sPSATable, string sStageTable)
        {
            try
            {
                //Get current timestamp
                string currentTimeStamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                string datastat = 0.ToString();
                // Produces e.g. insert into T select null, *, '<timestamp>', '0' from stageT. This
                // depends on the stage columns matching the PSA data columns in number and order.
                // SQLite stores the text '0' in the int column DataState as integer 0.
                string insertTableQuery = "insert into " + sPSATable + " select null, *, '" + currentTimeStamp + "', '" + datastat + "' from " + sStageTable;


                sqlDB_Connection.Open();

                using (var transaction = sqlDB_Connection.BeginTransaction())
                {

                    new SQLiteCommand(insertTableQuery, sqlDB_Connection).ExecuteNonQuery();

                    transaction.Commit();

                }

                sqlDB_Connection.Close();
                log.Debug("Dane z tabeli " + sStageTable + " zostaly skopiowane do tabeli " + sPSATable + ".");

            }

            catch
            {
                sqlDB_Connection.Close();
                throw;
            }
        }


        //Metoda wrappująca całą operację
        public static void SaveSourceToPSA(string DBPath, string DBName, SOURCE.IImportSource source)
        {
            // Any exception from a table stops the remaining tables of this source and is logged
            // here rather than rethrown, so the caller sees no failure.
            try
            {
                //Pobieranie załadowanych już plików
                DataSet ImportedData = source.getDataSet();

                if (ImportedData != null)
                {
                    //Dla każdej tabeli w dataset
                    foreach (DataTable dt in ImportedData.Tables)
                    {
                        if (dt != null)
                        {
                            log.Info("Wgrywanie danych z pliku " + dt.TableName);
                            //Nazwa tabel:
                            string targetPSATable = source.getPSATargetTable();
                            // Every table in the dataset uses the same stage and PSA names, taken
                            // from the source rather than from dt.
                            string stageTable = "stage" + targetPSATable;
                            //Połączanie do bazy danych - parametr mogę podać jako zmienną lokalną, ale dla czytelności wchodzę w kod metody
                            using (SQLiteConnection sqlDB_Connection = ConnectToDB(DBPath, DBName))
                            {
                                //Sprawdzenie czy baza danych istnieje
                                CreateDB(DBPath, DBName);

                                //Sprawdzenie czy tabela techniczna istnieje 
                                if (!DBTableExist(sqlDB_Connection, "TechTable"))
                                {
                                    CreateTechTable(sqlDB_Connection);
                                }

                                //Czyszczenie techTable z usuniętych tabel
                                CleanTechTable(sqlDB_Connection, DBPath, DBName);


                                //Sprawdzanie czy tabela istnieje w bazie danych
                                if (!DBTableExist(sqlDB_Connection, stageTable))
                                {
                                    CreateDBTable(sqlDB_Connection, stageTable, TableTypes.stage, source.GetPSAHeaders());
                                }

                                //Czyszczenie tabeli przed importem danych 
                                DeleteDataInStageTable(stageTable, sqlDB_Connection);


                                //załadowanie danych do tabeli stage
                                FillDBTable(sqlDB_Connection, stageTable, dt);

                                //Walidacja danych w tabeli stage - puste klucze i duplikaty
                                CheckData check = new CheckData(sqlDB_Connection, source);
                                // The duplicate check runs only when no empty key was found. On
                                // failure the stage rows stay where they are and nothing reaches
                                // PSA.
                                if (!check.isNullKeyExist() && !check.isDuplicateDataInStage())
                                {
                                    //Sprawdzanie czy tabela istnieje w bazie danych
                                    if (!DBTableExist(sqlDB_Connection, targetPSATable))
                                    {
                                        CreateDBTable(sqlDB_Connection, targetPSATable, TableTypes.PSA, source.GetPSAHeaders());
                                    }


                                    //Insert danych do tabeli PSA, DataStatus = 0
                                    InsertStageToPSA(sqlDB_Connection, targetPSATable, stageTable);
                                    log.Info("\t Dane z pliku " + dt.TableName + " zostaly wgrane do PSA");

                                    //Update techTable
                                    UpdateTechTable(sqlDB_Connection, source.GetPSAHeaders(), targetPSATable);
                                }
                                else
                                {
                                    log.Warn("\t Walidacja jakośći danych dla pliku " + dt.TableName + " ze źródła "+source.getName()+" nie powiodła się. Dane NIE zostały wgrane do PSA");
                                    //Arkusz rodziny bez tabeli PSA - rodzina nie zostanie połączona
                                    if (source is SOURCE.SourceConfigFileMultiSheetExcel multiExcel)
                                    {
                                        // Marks the whole multi-sheet family as failed because one
                                        // sheet has no PSA data.
                                        multiExcel.Family.familySuccess = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(e.Message);
                log.Error(e.StackTrace);
            }
        }

        /// <summary>
        /// The stage name here is built from each DataTable's name. A stage table that does not
        /// exist makes the DELETE throw, and nothing here catches it.
        /// </summary>
        public static void DeleteStageTables(string DBpath, string DBname, List<DataSet> datasets)
        {
            using (SQLiteConnection sqlDB_Connection = ConnectToDB(DBpath, DBname))
            {
                foreach (DataSet ds in datasets)
                {
                    foreach (DataTable dt in ds.Tables)
                    {
                        DeleteDataInStageTable("stage" + dt.TableName, sqlDB_Connection);
                    }
                }
            }
        }


        public static DataTable getDataTable(string SQLiteQuery, string DBPath, string DBName)
        {

            //Retrieve records from the database using sql query specified in parameter.
            //Drop the records in DataTable.
            //Return the DataTable with all results.
            DataTable SQLiteDataTable = new DataTable();

            try
            {
                // Uses its own connection, so callers need no open connection and the one they
                // hold is not touched.
                using (SQLiteConnection sqlDB_Connection = ConnectToDB(DBPath, DBName))
                {
                    sqlDB_Connection.Open();

                    using (SQLiteDataAdapter sqLiteDataAdapter = new SQLiteDataAdapter(SQLiteQuery, sqlDB_Connection))
                    {
                        //sda is the SQLiteDataAdapter
                        using (SQLiteCommandBuilder sqLiteCommandBuilder = new SQLiteCommandBuilder(sqLiteDataAdapter))
                        {
                            //sb is the SQLiteCommandBuilder
                            sqLiteDataAdapter.Fill(SQLiteDataTable);
                            sqlDB_Connection.Close();
                        }
                    }
                }

                return SQLiteDataTable;
            }
            catch
            {
                throw;
            }

        }

        /// <summary>
        /// Example: rows (A,T1), (B,T1), (C,T2) give [T1, T2].
        /// </summary>
        private static List<string> getPSATableNames(DataTable dTable)
        {
            try
            {
                //Take one column from data table
                return (from row in dTable.AsEnumerable() select row.Field<string>("PSATable")).Distinct().ToList<string>();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Example: setDataState(0, 1, ...) changes DataState 0 to 1 in every table named in
        /// TechTable, inside one transaction.
        /// </summary>
        public static void setDataState(int CurrentDataState, int FinalDataState, string DBPath, string DBName)
        {
            try
            {
                //Get all tableNames from techTable
                DataTable docTechDataTable = DBManagement.getDataTable("select * from TechTable", DBPath, DBName);
                List<string> lTableNames = getPSATableNames(docTechDataTable);

                //Połączenie z bazą danych
                using (SQLiteConnection sqlDB_Connection = ConnectToDB(DBPath, DBName))
                {
                    sqlDB_Connection.Open();
                    using (var transaction = sqlDB_Connection.BeginTransaction())
                    {
                        foreach (string table in lTableNames)
                        {
                            // The UPDATE is given as the adapter's select command, so Fill is what
                            // executes it. It returns no rows, which leaves Update with nothing to
                            // write.
                            using (SQLiteDataAdapter sqLiteDataAdapter = new SQLiteDataAdapter("update " + table + " set DataState = " + FinalDataState.ToString() + " where DataState = " + CurrentDataState.ToString(), sqlDB_Connection))
                            {
                                //sda is the SQLiteDataAdapter
                                using (SQLiteCommandBuilder sqLiteCommandBuilder = new SQLiteCommandBuilder(sqLiteDataAdapter))
                                {
                                    //sb is the SQLiteCommandBuilder
                                    DataTable SQLiteDataTable = new DataTable();
                                    //Usuwanie wartości z dataTable - tam nie potrzeba mieć wierszy, wystarczy struktura
                                    sqLiteDataAdapter.Fill(SQLiteDataTable);
                                    sqLiteDataAdapter.Update(SQLiteDataTable);
                                }
                            }
                        }
                        // If any table's update throws, the transaction is disposed without commit
                        // and no table changes.
                        transaction.Commit();
                    }

                    //Koniec połączenia do bazy danych
                    sqlDB_Connection.Close();
                }
            }
            catch
            {
                throw;
            }

        }

        /// <summary>
        /// Same mechanism as setDataState, limited to the single table named by TableName.
        /// </summary>
        public static void setDataStateForSelectedTable(int CurrentDataState, int FinalDataState, string DBPath, string DBName, string TableName)
        {
            try
            {
                //Połączenie z bazą danych
                using (SQLiteConnection sqlDB_Connection = ConnectToDB(DBPath, DBName))
                {
                    sqlDB_Connection.Open();
                    using (var transaction = sqlDB_Connection.BeginTransaction())
                    {
                        //Generowanie query
                        using (SQLiteDataAdapter sqLiteDataAdapter = new SQLiteDataAdapter("update " + TableName + " set DataState = " + FinalDataState.ToString() + " where DataState = " + CurrentDataState.ToString(), sqlDB_Connection))
                        {
                            //sda is the SQLiteDataAdapter
                            using (SQLiteCommandBuilder sqLiteCommandBuilder = new SQLiteCommandBuilder(sqLiteDataAdapter))
                            {
                                //sb is the SQLiteCommandBuilder
                                DataTable SQLiteDataTable = new DataTable();
                                //Usuwanie wartości z dataTable - tam nie potrzeba mieć wierszy, wystarczy struktura
                                sqLiteDataAdapter.Fill(SQLiteDataTable);
                                sqLiteDataAdapter.Update(SQLiteDataTable);
                            }
                        }
                        transaction.Commit();
                    }

                    //Koniec połączenia do bazy danych
                    sqlDB_Connection.Close();
                }
            }
            catch
            {
                throw;
            }

        }

        public static void MultiSheetExcelProcess(string DBPath, string DBName, SOURCE.SourceConfigFileMultiSheetExcel multiExcel)
        {
            try
            {


                using (SQLiteConnection sqlDB_Connection = ConnectToDB(DBPath, DBName))
                {
                    // DBTableExist runs while the connection is still closed, and the create
                    // statement opens it only for its own execution.
                    if (!DBTableExist(sqlDB_Connection, multiExcel.MergedTableName))
                    {
                        SQLiteCommand createTable = new SQLiteCommand(multiExcel.CreateTableQuery, sqlDB_Connection);
                        sqlDB_Connection.Open();
                        createTable.ExecuteNonQuery();
                        sqlDB_Connection.Close();
                    }
                    // The append, drop and TechTable update queries run in this order on one open
                    // connection, without an explicit transaction.
                    sqlDB_Connection.Open();
                    new SQLiteCommand(multiExcel.AppendTableQuery, sqlDB_Connection).ExecuteNonQuery();

                    new SQLiteCommand(multiExcel.DropSmallTablesQuery, sqlDB_Connection).ExecuteNonQuery();

                    new SQLiteCommand(multiExcel.UpdateTechTableQuery, sqlDB_Connection).ExecuteNonQuery();
                    sqlDB_Connection.Close();
                    // Runs after Close because CleanTechTable needs a closed connection. It
                    // removes TechTable rows for tables that the drop query removed.
                    CleanTechTable(sqlDB_Connection, DBPath, DBName);
                }



            }
            catch
            {
                throw;
            }
        }
    }
}
