/*
 * Drives an ETL run against a SQLite PSA database. The constructor reads ETLConfig.xml beside the
 * executing assembly to get the config folder, file mask, DBPath and DBName. It then builds
 * IImportSource objects from the matching config files through ReadSourceConfiguration and queues
 * them all in a dictionary keyed by GetHashCode. A front end can list them with
 * GetImportSourceListToDisplay and narrow the queue with MarkClickedConfigs or MarkSelectedConfigs
 * before LoadDataToPSA writes each queued source through DBManagement. The remaining methods read
 * tables back, change data states or delete the database file, all using the paths loaded first.
 */
using ETL.PSADataProcess;
using ETL.SOURCE;
using Logs;
using SRTools;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace ETL
{
    public class ImportData
    {
        private static readonly log4net.ILog log = LogHelper.GetLogger();
        private XmlDocument EtlConfigXML;
        private string ETLConfigFileName = "ETLConfig.xml";
        private string ConfigSourcePath;
        private string ConfigSourceFileMask;
        private string DBPath;
        private string DBName;

        private List<string> ConfigPathList;

        /// <summary>
        /// Every source built from the config files; the Mark methods never shrink it, so each
        /// selection starts again from the full set.
        /// </summary>
        private List<IImportSource> ImportSourceList;
        /// <summary>
        /// Sources queued for LoadDataToPSA, keyed by each source's GetHashCode; stays null when no
        /// config folder was found.
        /// </summary>
        private Dictionary<int, IImportSource> ListaDoZaładownia;

        // konstruktor
        public ImportData(string ConfigFileName = "ETLConfig.xml")
        {
            ETLConfigFileName = ConfigFileName;
            LoadETLConfigFileAndSetVariables();
            // Null only when the folder is missing; an existing folder with no matching files
            // gives an empty list and no warning, and the queue is then empty.
            ConfigPathList = ConfigFilesListCreation();

            if (ConfigPathList != null)
            {
                //load configuration
                ReadSourceConfiguration readSourceConfig = new ReadSourceConfiguration(ConfigPathList);
                ImportSourceList = readSourceConfig.GetImportSourceList();
                ListaDoZaładownia = ImportSourceList2Dictonary();
            }
            else
            {
                log.Warn("Brak plikow konfiguracyjnych do wczytania w folderze: \t" + ConfigSourcePath + "\t pasujacych do maski " + ConfigSourceFileMask);
            }
        }
        /// <summary>
        /// Loads only the paths from the default ETLConfig.xml, builds no source list, and drops
        /// the stage tables of the given data sets at once; MultiSheetFamily.DeleteStageTables
        /// calls it.
        /// </summary>
        public ImportData(List<DataSet> DataSetToBeDeleted)
        {
            LoadETLConfigFileAndSetVariables();
            DBManagement.DeleteStageTables(DBPath, DBName, DataSetToBeDeleted);
        }
        /* Loads ETL configuration file - this file contains ConfigSourcePath, ConfigSourceFileMask, DBPath, DBName.
         * Throws an exception when couldn't open file */
        private void LoadETLConfigFileAndSetVariables()
        {
            try
            {
                EtlConfigXML = new XmlDocument();
                // The config file is found next to the running assembly, not in the working
                // directory.
                String etlConfigFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                etlConfigFilePath = Path.Combine(etlConfigFilePath, ETLConfigFileName);
                EtlConfigXML.Load(etlConfigFilePath);
                XmlElement root = EtlConfigXML.DocumentElement;
                // A missing node makes SelectSingleNode return null and InnerText throw, which
                // lands in the catch below.
                ConfigSourcePath = root.SelectSingleNode("ConfigSourcePath").InnerText;
                ConfigSourceFileMask = root.SelectSingleNode("ConfigSourceFileMask").InnerText;
                DBName = root.SelectSingleNode("SQLite/DBName").InnerText;
                DBPath = root.SelectSingleNode("SQLite/DBPath").InnerText;
            }
            catch
            {
                log.Fatal("Nie wczytany plik konfiguracyjny, zły format");
                // Rethrown after logging, so a bad or missing config file makes the constructor
                // fail.
                throw;
            }

        }
        /* Loads data from sources to PSA DataBase */
        public void LoadDataToPSA()
        {
            // Null only when the config folder was missing at construction; an empty queue just
            // logs the completion message.
            if (ListaDoZaładownia != null)
            {
                foreach (IImportSource importSource in ListaDoZaładownia.Values)
                {
                    log.Info("----------------------------Wczytuje plik konfiguracyjny: " + importSource.getName() + "--------------------------");
                    DBManagement.SaveSourceToPSA(DBPath, DBName, importSource);

                    if (importSource is SourceConfigFileMultiSheetExcel)
                    {
                        var source = (SourceConfigFileMultiSheetExcel)importSource;
                        // numberOfProcessedFiles is raised in
                        // SourceConfigFileMultiSheetExcel.getDataSet and reaches the family size
                        // only once every member has been read, so for a family of three the merge
                        // can run only after the third; familySuccess blocks it when any member
                        // returned no data.
                        if (source.Family.numberOfProcessedFiles == source.Family.ConfigFiles.Count && source.Family.familySuccess == true)
                        {
                            DBManagement.MultiSheetExcelProcess(DBPath, DBName, source);
                            // Resetting the counter lets the family be counted from zero on a
                            // later load.
                            source.Family.numberOfProcessedFiles = 0;
                        }
                    }
                }
                log.Info("Operacje na bazie danych PSA zostaly zakonczone.");
            }
            else
            {
                log.Warn("Nic nie zostało dodane do bazy PSA");
            }
        }
        /* Creates list of path for config files. Path for config folder is taken from ETLConfig.xml file */
        private List<string> ConfigFilesListCreation()
        {
            if (System.IO.Directory.Exists(ConfigSourcePath))
            {
                return Directory.GetFiles(ConfigSourcePath, ConfigSourceFileMask).ToList();
            }
            else
            {
                return null;
            }
        }

        /* Prepares source information to be used in frontend */
        public List<SourceInfo> GetImportSourceListToDisplay()
        {
            var sources = new List<SourceInfo>();
            if (ImportSourceList != null)
            {
                foreach (IImportSource importSource in ImportSourceList)
                {
                    SourceInfo si = new SourceInfo();
                    si.SourceName = importSource.getName();
                    // The same GetHashCode value keys ListaDoZaładownia, which is how
                    // MarkSelectedConfigs finds the entry to drop.
                    si.HashCode = importSource.GetHashCode();
                    si.toImport = true;
                    sources.Add(si);
                }
            }
            return sources;
        }

        /* Function takes items selected in form (SourceInfo type) and creates Dictonary with those items to be loaded to DB */
        public void MarkClickedConfigs(List<SourceInfo> selectedItems)
        {
            // Rebuilding from the full list first means earlier selections do not carry over.
            ListaDoZaładownia = ImportSourceList2Dictonary();
            var newList = new Dictionary<int, IImportSource>();
            foreach (SourceInfo si in selectedItems)
            {
                // Single throws when no source or more than one source has that name;
                // ReadSourceConfiguration drops sources with a repeated name, so a name from
                // GetImportSourceListToDisplay matches exactly one.
                KeyValuePair<int, IImportSource> kp = ListaDoZaładownia.Single(kvp => kvp.Value.getName() == si.SourceName);
                // Selecting the same item twice throws here, since the key is already present.
                newList.Add(kp.Key, kp.Value);
            }
            ListaDoZaładownia = newList;
        }
        /* Function takes items selected in form (SourceInfo type) and removes them from  Dictonary with items to be loaded to DB) */
        public void MarkSelectedConfigs(List<SourceInfo> selectedItems)
        {
            // Starts from every source, then removes those whose toImport flag was cleared; items
            // still flagged stay queued, and an unknown HashCode is ignored by Remove.
            ListaDoZaładownia = ImportSourceList2Dictonary();
            foreach (SourceInfo si in selectedItems)
            {
                if (si.toImport == false)
                {
                    ListaDoZaładownia.Remove(si.HashCode);
                }
            }
        }

        /* Converts List<IImportSource> to Dictonary */
        private Dictionary<int, IImportSource> ImportSourceList2Dictonary()
        {
            var slownik = new Dictionary<int, IImportSource>();
            // A null ImportSourceList, as when the config folder was missing, yields an empty
            // dictionary.
            foreach (IImportSource item in ImportSourceList ?? new List<IImportSource>())
            {
                slownik.Add(item.GetHashCode(), item);
            }
            return slownik;
        }

        /* Gets data from PSA using BuildUnionSQL function from DataExtract class */
        [Obsolete]
        public DataTable getDataFromPSA(string[] obligatoryColumns, string[] optionalColumns = null, int state = 1)
        {
            var dataExtract = new DataExtract(DBPath, DBName);
            var statementSQL = dataExtract.BuildUnionSQL(obligatoryColumns, optionalColumns, state);

            // An empty statement yields an empty DataTable instead of a query.
            if (statementSQL != string.Empty)
            {
                return DBManagement.getDataTable(statementSQL, DBPath, DBName);
            }
            else
            {
                return new DataTable();
            }
        }
        /* Gets data from PSA and separates into many data tables */
        public List<DataTable> getDataFromPSAinManyDataTables(string[] obligatoryColumns, string[] optionalColumns = null, int state = 1)
        {
            var dataTablesList = new List<DataTable>();

            // Without the database file nothing is queried and the empty list is returned after
            // logging.
            if (File.Exists(Path.Combine(DBPath, DBName)))
            {
                var dataExtract = new DataExtract(DBPath, DBName);

                List<string> sqlStatementsList = dataExtract.GetSingleSQLsList(obligatoryColumns, optionalColumns, state);

                if (sqlStatementsList != null)
                {
                    foreach (string sqlStatement in sqlStatementsList)
                    {
                        var dt = DBManagement.getDataTable(sqlStatement, DBPath, DBName);

                        int fromIndex = sqlStatement.LastIndexOf("FROM");
                        int whereIndex = sqlStatement.LastIndexOf("WHERE");
                        // The table name is cut between the last FROM and the last WHERE, skipping
                        // 'FROM ' plus one more character and dropping two characters before
                        // WHERE; for 'FROM [Tab] WHERE', fromIndex 0 and whereIndex 11 give
                        // Substring(6, 3), which is 'Tab'.
                        string tableName = sqlStatement.Substring(fromIndex + 6, whereIndex - fromIndex - 8);

                        dt.TableName = tableName;
                        dataTablesList.Add(dt);
                    }
                }
            }
            else
            {
                log.Error("Plik bazodanowy PSA nie istnieje - prosze uruchomic proces ETL w celu zbudowania bazy i zaladowania do niej danych.");
            }
            return dataTablesList;
        }

        /* Sets new data state in PSA */
        public void SetPSAStatusForSingleTable(int currentStatus, int newStatus, String TableName)
        {
            try
            {
                DBManagement.setDataStateForSelectedTable(currentStatus, newStatus, DBPath, DBName, TableName);
            }
            catch (Exception e)
            {

                // Failures are only logged as warnings; the caller gets no exception and no return
                // value.
                log.Warn(e.Message);
            }
        }
        /* Sets new data state in PSA */
        public void SetPSAStatus(int currentStatus, int newStatus)
        {
            try
            {
                DBManagement.setDataState(currentStatus, newStatus, DBPath, DBName);
            }
            catch (Exception e)
            {

                log.Warn(e.Message);
            }
        }
        public void deletePSADB()
        {
            // Forcing a collection and waiting for finalizers lets objects still holding the
            // database file open release it before the delete.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            if (File.Exists(Path.Combine(DBPath, DBName)))
            {
                System.IO.File.Delete(Path.Combine(DBPath, DBName));
            }
        }


        /// <summary>
        /// Replaces each table with more than maxNbrOfRecords rows by a set of new tables with the
        /// same column names and types, moving rows out of the original into them.
        /// </summary>
        [Obsolete]
        private List<DataTable> SplitDataTable(List<DataTable> dtList, int maxNbrOfRecords)
        {
            var tables2BeSplitted = new List<DataTable>();  //lista tablic dt, ktore beda rozdzielone na inne tablice dt
            var temporaryLists = new List<DataTable[]>();  // lista listy tablic dt ( zbiór całości wyników rozdzielenia dt)
            foreach (DataTable dt in dtList)
            {
                if (dt.Rows.Count > maxNbrOfRecords)
                {
                    int nbrTablesCreated = (dt.Rows.Count / maxNbrOfRecords) + 1;
                    DataTable[] dtTempArray = new DataTable[nbrTablesCreated];
                    for (int i = 0; i < nbrTablesCreated; i++)
                    {
                        dtTempArray[i] = new DataTable();
                        foreach (DataColumn clmn in dt.Columns)
                        {
                            dtTempArray[i].Columns.Add(clmn.ColumnName, clmn.DataType);
                        }
                        int existingrows = 0;
                        for (int j = 0; j < maxNbrOfRecords; j++)
                        {
                            if (j < dt.Rows.Count)
                            {
                                dtTempArray[i].ImportRow(dt.Rows[j - existingrows]);
                                dt.Rows.Remove(dt.Rows[j - existingrows]);
                                existingrows++;
                            }
                        }
                        // GetTotalMemory(true) forces a collection before measuring, so each
                        // logged value reflects live memory after the chunk.
                        log.Debug("Memory usage in MB: "+(GC.GetTotalMemory(true) / 1000000).ToString());
                    }
                    tables2BeSplitted.Add(dt);
                    temporaryLists.Add(dtTempArray);
                }
            }
            // Originals are removed and pieces added only after the loop, because changing dtList
            // while enumerating it would throw.
            foreach (DataTable dt in tables2BeSplitted)
            {
                dtList.Remove(dt);
            }

            foreach (var x in temporaryLists)
            {
                dtList.AddRange(x);
            }
            return dtList;
        }
    }
}
