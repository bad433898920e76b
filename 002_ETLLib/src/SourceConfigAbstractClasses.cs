/*
 * Reads an ETL source definition from XML and loads the files it describes into DataTables.
 * ImportSourceCreator reads Source/SourceType and builds the matching concrete config. The
 * SourceConfig constructor reads the settings common to all sources from the child element named
 * "SourceConfig" plus that type. SourceConfigFile adds the file-specific settings and creates the
 * download and unpack helpers. getDataSet then runs download, unpack, listing by mask, the
 * subclass's FillDataTable for each file, adds the ReportDate and parameter columns, and moves the
 * loaded files to the archive at the end. PSAHeaders pairs each output column's quoted header with
 * its SQL mapping; it is built in the constructor and extended while loading.
 */
using log4net;
using S22.Imap;
using SRTools;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Xml.Linq;

namespace ETL.SOURCE
{
    static class ImportSourceCreator
    {
        private static readonly ILog log = Logs.LogHelper.GetLogger();

        /// <summary>
        /// Maps the SourceType text to a concrete config object. Any exception is logged and turned
        /// into a null return, including an unknown type, a missing element or a validation error
        /// thrown by a constructor, so callers must check for null.
        /// </summary>
        public static IImportSource createSourceType(XDocument XML)
        {
            try
            {
                string sourceType = XML.Element("Source").Element("SourceType").Value;
                switch (sourceType)
                {
                    case "FileFixWidth":
                        return new SourceConfigFileFixWidth(XML);
                    case "FileDelimited":
                        return new SourceConfigFileDelimited(XML);
                    case "FileExcel":
                        return new SourceConfigFileExcel(XML);
                    case "FileMultiSheetExcel":
                        // The multi-sheet config gets the mask from its own section as a separate
                        // constructor argument, in addition to the XML.
                        string sourceFileMask = XML.Element("Source").Element("SourceConfigFileMultiSheetExcel").Element("SourceFileMask").Value;
                        return new SourceConfigFileMultiSheetExcel(XML, sourceFileMask);
                    case "SQLite":
                        return new SourceConfigSQLite(XML);
                    default:
                        // This exception is caught just below, so an unknown type also ends as a
                        // logged null.
                        throw new Exception("Source Type: " + XML.Element("Source").Element("SourceType").Value + " not implemented");
                }
            }
            catch (Exception e)
            {
                log.Error("Unable to create ConfigSource: " + e.Message);
                log.Error(e.StackTrace);
                return null;
            }
        }
    }

    /// <summary>
    /// Holds the per-column settings. KeyColumns, UpdateCheckColumns and ColumnSQLMap are each
    /// checked in the constructor to have exactly NbrColumns entries, so index i refers to the same
    /// source column in all of them.
    /// </summary>
    abstract class SourceConfig
    {
        protected string Name;
        protected Parameter[] Params;
        protected SourceTypes SourceType;
        protected int NbrColumns;
        protected bool[] KeyColumns;
        protected bool[] UpdateCheckColumns;
        protected string[] ColumnSQLMap;
        protected string PSATargetTbl;
        protected string ArchivePath;
        protected static readonly ILog log = Logs.LogHelper.GetLogger();

        public SourceConfig(XDocument XML)
        {
            try
            {
                // Enum.Parse throws for a value that is not a SourceTypes member, and the outer
                // rethrow sends that to the caller.
                SourceType = (SourceTypes)Enum.Parse(typeof(SourceTypes), XML.Element("Source").Element("SourceType").Value);
                // The section name is built from the type, so "FileDelimited" reads its settings
                // from the element SourceConfigFileDelimited.
                string SourceClass = "SourceConfig" + XML.Element("Source").Element("SourceType").Value;
                List<string> columns = new List<string>();
                Name = XML.Element("Source").Element(SourceClass).Element("Name").Value;

                try
                {
                    // Params children are read in pairs: the first of each pair gives ParamSQLMap
                    // and the second gives ParamValue, and the pair is added only after its value
                    // is read. An unpaired last child is therefore not added.
                    bool ifHeader = true;
                    List<Parameter> Params_list = new List<Parameter>();
                    Parameter currentPair = new Parameter();
                    foreach (var node in XML.Element("Source").Element(SourceClass).Element("Params").Elements())
                    {
                        if (ifHeader)
                        {
                            currentPair.ParamSQLMap = ((XElement)node).Value;
                            ifHeader = !ifHeader;
                        }
                        else
                        {
                            currentPair.ParamValue = ((XElement)node).Value;
                            ifHeader = !ifHeader;
                            Params_list.Add(currentPair);
                        }
                    }
                    Params = Params_list.ToArray();
                    Params_list.Clear();
                }
                catch
                {
                    // Any failure here, for example a missing Params element making Elements() run
                    // on null, leaves Params null, and getDataSet then adds no parameter columns.
                    Params = null;
                }

                NbrColumns = Int32.Parse(XML.Element("Source").Element(SourceClass).Element("NbrColumns").Value);

                // Each child is one flag per column, and only the exact lowercase text "true" sets
                // it.
                foreach (var node in XML.Element("Source").Element(SourceClass).Element("KeyColumns").Elements())
                {
                    columns.Add(((XElement)node).Value);
                }
                // A flag list longer or shorter than NbrColumns rejects the whole config; the same
                // check follows for the other two lists.
                if (NbrColumns != columns.Count)
                    throw new Exception("Source: " + Name + ": NbrColumns != KeyColumns.Length");
                else
                {
                    KeyColumns = new bool[columns.Count];
                    for (int i = 0; i < NbrColumns; i++)
                        KeyColumns[i] = (columns[i] == "true");
                }
                columns.Clear();

                foreach (var node in XML.Element("Source").Element(SourceClass).Element("UpdateCheckColumns").Elements())
                {
                    columns.Add(((XElement)node).Value);
                }
                if (NbrColumns != columns.Count)
                    throw new Exception("Source: " + Name + ": NbrColumns != UpdateCheckColumns.Length");
                else
                {
                    UpdateCheckColumns = new bool[columns.Count];
                    for (int i = 0; i < NbrColumns; i++)
                        UpdateCheckColumns[i] = (columns[i] == "true");
                }
                columns.Clear();


                foreach (var node in XML.Element("Source").Element(SourceClass).Element("ColumnSQLMap").Elements())
                {
                    columns.Add(((XElement)node).Value);
                }
                if (columns.Count != NbrColumns)
                    throw new Exception("Source: " + Name + ": NbrColumns != ColumnSQLMap.Length");
                ColumnSQLMap = columns.ToArray();

                PSATargetTbl = XML.Element("Source").Element(SourceClass).Element("PSATargetTbl").Value;

                // Only a space character is checked; tabs or other whitespace pass this test.
                if (PSATargetTbl.Contains(" "))
                    throw new Exception("Source: " + Name + ": PSATargetTbl contains whitespace");

                ArchivePath = XML.Element("Source").Element(SourceClass).Element("ArchivePath").Value;
            }
            catch
            {
                // The rethrow reaches createSourceType, which logs it and returns null.
                throw;
            }
        }

        // Zwraca tablicę flag informujących, w których kolumnach requesta znajdują się kolumny kluczowe.
        public bool[] getKeyColumns()
        {
            return KeyColumns;
        }

        // Zwraca nazwe Config'a
        public string getName()
        {
            return Name;
        }

        // Zwraca tablicę flag informujących, w których kolumnach requesta znajdują się kolumny służące do sprawdzenia wersji rekordu.
        public bool[] getUpdateCheckColumns()
        {
            return UpdateCheckColumns;
        }

        public string getPSATargetTable()
        {
            return PSATargetTbl;
        }
    }

    /// <summary>
    /// Adds file handling on top of the column settings. The constructor must succeed before
    /// getDataSet can run, because it creates DownloadInterface, UnpackInterface and PSAHeaders.
    /// </summary>
    abstract class SourceConfigFile : SourceConfig
    {
        protected bool HasHeader;
        protected string[] HeaderPattern;
        public string SourcePath;
        public string SourceFileMask;
        protected string[] NotDataLine;
        protected int[] ReportDate;
        protected bool OpenFileManual;
        protected DownloadTypes? DownloadType;
        protected DOWNLOAD.IDownload DownloadInterface;
        protected UnpackTypes? UnpackType;
        protected UNPACK.IUnpack UnpackInterface;
        protected List<PSAHeader> PSAHeaders;

        /// <summary>
        /// Each subclass fills dt from one file. Returning false makes getDataSet skip that file:
        /// its table is not added and the file is not archived.
        /// </summary>
        public abstract bool FillDataTable(DataTable dt, string filePath);

        public SourceConfigFile(XDocument XML) : base(XML)
        {
            try
            {
                string SourceClass = "SourceConfig" + XML.Element("Source").Element("SourceType").Value;

                //Sprawdzenie czy w configu jest zawarty parametr ReportDate
                try
                {
                    // The value is "start length" separated by one space, for example "5 8", and
                    // is later used as Substring(5, 8) of the file name. A missing or malformed
                    // value leaves ReportDate null, and then no date column is added.
                    string[] Date = XML.Element("Source").Element(SourceClass).Element("ReportDate").Value.Split(' ');
                    ReportDate = new int[2];
                    ReportDate[0] = int.Parse(Date[0]);
                    ReportDate[1] = int.Parse(Date[1]);
                }
                catch (Exception e)
                {
                    log.Debug(Name + " Parametr ReportDate nie zostal przypisany, nie jest to obligatoryjne --" + e.Message);
                    ReportDate = null;
                }
            
                // HasHeader is true only for the exact text "true".
                HasHeader = (XML.Element("Source").Element(SourceClass).Element("HasHeader").Value == "true");

                List<string> columns = new List<string>();

                // Header names are required and must match NbrColumns, because the PSAHeaders loop
                // below reads HeaderPattern[i] for every column.
                foreach (var node in XML.Element("Source").Element(SourceClass).Element("HeaderPattern").Elements())
                {
                    columns.Add(((XElement)node).Value);
                }
                if (columns.Count != NbrColumns)
                    throw new Exception("Source: " + Name + ": NbrColumns != HeaderPattern.Length");
                HeaderPattern = columns.ToArray();
                // The list is cleared so that it can be reused to collect the NotDataLine
                // prefixes.
                columns.Clear();

                SourcePath = XML.Element("Source").Element(SourceClass).Element("SourcePath").Value;
                SourceFileMask = XML.Element("Source").Element(SourceClass).Element("SourceFileMask").Value;

                //Check for NotDataLine paramater in config
                try
                {
                    // A missing NotDataLine element makes Elements() fail on null and ends as
                    // null. An empty element gives an empty array, and IsDataLine then accepts
                    // every line.
                    foreach (var node in XML.Element("Source").Element(SourceClass).Element("NotDataLine").Elements())
                    {
                        columns.Add(((XElement)node).Value);
                    }
                    NotDataLine = columns.ToArray();
                }
                catch (Exception e)
                {
                    log.Debug(Name + " Parametr NotDataLine nie zostal przypisany, nie jest to obligatoryjne --" + e.Message);
                    NotDataLine = null;
                }
            
            
            
            
                // OpenFileManual is set only by the exact text "true".
                OpenFileManual = XML.Element("Source").Element(SourceClass).Element("OpenFileManual").Value == "true";
                // DownloadType and UnpackType are required, and a name outside their enums throws
                // out of the constructor. Each creator chooses its implementation from the same
                // XML.
                DownloadType = (DownloadTypes?)Enum.Parse(typeof(DownloadTypes), XML.Element("Source").Element(SourceClass).Element("DownloadType").Value);
                DownloadInterface = DOWNLOAD.DownloadCreator.CreateDownloadType(XML);
                UnpackType = (UnpackTypes?)Enum.Parse(typeof(UnpackTypes), XML.Element("Source").Element(SourceClass).Element("UnpackType").Value);
                UnpackInterface = UNPACK.UnpackCreator.CreateUnpackType(XML);

                // One header is built per configured column, with apostrophes removed and the
                // result wrapped in single quotes. For example, "Client's ID" becomes "'Clients
                // ID'", paired with ColumnSQLMap at the same index.
                PSAHeaders = new List<PSAHeader>();
                for (int i = 0; i < NbrColumns; i++)
                {
                    PSAHeader h = new PSAHeader();
                    h.Header = ("'" + HeaderPattern[i].Replace("'", "") + "'");
                    h.SQLMap = ColumnSQLMap[i];
                    PSAHeaders.Add(h);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns one DataTable per loaded file, named after that file. It returns null when no
        /// file matches the mask, when nothing was kept, or when any exception occurs; the
        /// exception is logged.
        /// </summary>
        public virtual DataSet getDataSet()
        {
            try
            {
                // na początku, bazując na mapowaniu z XMLa pobieramy plik z miejsca docelowego.
                if (GetType().Name != "SourceConfigFileMultiSheetExcel")
                {
                    // The multi-sheet Excel source, recognised by its runtime type name, skips
                    // download and unpack and only reads the files already in SourcePath.
                    download();

                    // wypakowujemy plik spod odpowiedniej maski
                    unpack(SourcePath, SourceFileMask);
                }

                // FillDataTable tworzy obiekt żródłowego typu StreamReader, wypełnia Data Table wgłąb z powyższego strumienia.
                DataSet dSet = new DataSet();
                int tableCount = 0;

                // The listing runs after unpack, so files just extracted into SourcePath are
                // included.
                string[] fileList = GetFileListByMask(SourcePath, SourceFileMask);
                if (fileList.Length == 0)
                {
                    log.Info("Dla zrodla " + getName() + " nie znaleziono zadnych plikow");
                    return null;
                }

                // These flags make sure the ReportDate and parameter headers are appended to
                // PSAHeaders once per call, even though every table gets the columns.
                bool flag_date = false;
                bool flag_params = false;
                // pliki archiwizujemy dopiero po wczytaniu wszystkich, aby błąd nie zostawił ich w archiwum bez danych
                List<string> filesToArchive = new List<string>();

                foreach (string file in fileList)
                {
                    DataTable dTable = new DataTable();

                    log.Info("Rozpoczecie importowania danych z pliku - " + Path.GetFileName(file) + ".");
                    dTable.TableName = Path.GetFileName(file);

                    // When FillDataTable returns false, the file is neither added nor archived and
                    // stays in the source folder.
                    if (FillDataTable(dTable, file))
                    {
                        log.Debug("Dane zostaly dodane do data table.");
                        // Multi-sheet tables are never queued for archiving, so for that type
                        // filesToArchive stays empty.
                        if (GetType().Name != "SourceConfigFileMultiSheetExcel")
                        {
                            // plik .xlsb zamieniony przez ConvertXLSBtoXLSX archiwizujemy jako wczytany .xlsx
                            filesToArchive.Add(File.Exists(file) ? file : Path.ChangeExtension(file, ".xlsx"));
                        }
                        tableCount++;

                        #region Wpisanie headerów powstałych na podstawie daty i parametrów do obiektu DataTable
                        // Jeżeli plik Configa zawierał informacje na temat dat ze źródła, Ekstraktor wpisuje je w ostatnią kolumnę tabeli
                        if (ReportDate != null)
                        {
                            // The column's DefaultValue is the text cut from the file name, so
                            // every row of this file carries the same value.
                            DataColumn column = new DataColumn("ReportDate", typeof(string));
                            column.DefaultValue = getDateFromFileName(Path.GetFileName(file), ReportDate);
                            dTable.Columns.Add(column);
                            if (!flag_date)
                            {
                                PSAHeaders.Add(Parse("ReportDate"));
                                flag_date = true;
                            }
                        }

                        // Jeżeli plik Configa zawierał dodatkowe parametry, Extraktor wstawi je do ostatnich kolumn tabeli
                        if (Params != null)
                        {

                            foreach (Parameter param in Params)
                            {
                                // Each parameter becomes a string column named after its SQL
                                // mapping, with its configured value as the default.
                                DataColumn column = new DataColumn(param.ParamSQLMap, typeof(string));
                                column.DefaultValue = param.ParamValue;
                                dTable.Columns.Add(column);
                                if (!flag_params)
                                {
                                    PSAHeaders.Add(Parse(param.ParamSQLMap));
                                }
                            }
                            // The flag is set after the first table that has parameters, so later
                            // files add columns but no further headers.
                            flag_params = true;
                        }
                        #endregion

                        // jeżeli wszystko poszło zgodnie z planem zapisz DataTable do zbiorczego DataSet'u
                        dSet.Tables.Add(dTable);
                    }
                }
                // plik, którego nie udało się zarchiwizować, zostaje w źródle - jego danych nie wczytujemy, aby nie zdublować ich przy kolejnym uruchomieniu
                for (int i = filesToArchive.Count - 1; i >= 0; i--)
                {
                    // For file sources a table and its file are added together, so index i points
                    // at the same file in both lists. The loop runs backwards so that a removal
                    // does not shift indexes still to be visited. Example: files A, B and C are
                    // loaded and B fails to move; table 1 is dropped, A and C are returned, and B
                    // stays for the next run.
                    if (!moveToArchive(ArchivePath, filesToArchive[i]))
                    {
                        dSet.Tables.RemoveAt(i);
                        tableCount--;
                    }
                }
                if (dSet.Tables.Count == 0)
                    return null;
                else
                {
                    if (dSet.Tables.Count != 0)
                        log.Info("Wczytano " + DataSetRowCount(dSet) + " rekordow z " + tableCount + " plikow");                    
                    else
                        log.Warn("Proces wczytywania danych do DataTable zostal zakonczony. NIE wczytano rekordów.");
                    return dSet;
                }
            }
            catch (Exception e)
            {
                // An exception inside the loading loop happens before the archive step, so all
                // files stay in the source folder.
                log.Error(e.Message);
                log.Error(e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Adds up the row counts of all tables in a long, for the summary log line.
        /// </summary>
        private long DataSetRowCount(DataSet ds)
        {
            long count = 0;
            foreach (DataTable dt in ds.Tables)
            {
                count += dt.Rows.Count;
            }
            return count;
        }


        /// <summary>
        /// Older single-table variant: it merges every loaded file into one table, names the date
        /// column "DATE" instead of "ReportDate", and has no multi-sheet exception.
        /// </summary>
        [Obsolete]
        public DataTable getDataTable()
        {
            try
            {
                // na początku, bazując na mapowaniu z XMLa pobieramy plik z miejsca docelowego.
                download();

                // wypakowujemy plik spod odpowiedniej maski
                unpack(SourcePath, SourceFileMask);

                // FillDataTable tworzy obiekt żródłowego typu StreamReader, wypełnia Data Table wgłąb z powyższego strumienia.
                DataTable dTable = new DataTable();
                int tableCount = 0;

                string[] fileList = GetFileListByMask(SourcePath, SourceFileMask);
                if (fileList.Length == 0)
                {
                    log.Info("Dla zrodla " + getName() + " nie znaleziono zadnych plikow");
                    return null;
                }

                bool flag_date = false;
                bool flag_params = false;
                // pliki archiwizujemy dopiero po wczytaniu wszystkich, aby błąd nie zostawił ich w archiwum bez danych
                List<string> filesToArchive = new List<string>();

                foreach (string file in fileList)
                {

                    // tworzymy pomocniczy obiekt dt (DataTable), tego nie zapisujemy
                    DataTable dt = new DataTable();

                    log.Debug("Rozpoczecie wypelniania tabeli danymi z pliku - " + Path.GetFileName(file) + ".");

                    // Each file is filled into its own temporary table first, so the extra columns
                    // can be added before it is merged into dTable.
                    if (FillDataTable(dt, file))
                    {
                        log.Debug("Dane zostaly dodane do data table.");
                        filesToArchive.Add(file);
                        tableCount++;

                        #region Wpisanie headerów powstałych na podstawie daty i parametrów do obiektu DataTable
                        // Jeżeli plik Configa zawierał informacje na temat dat ze źródła, Ekstraktor wpisuje je w ostatnią kolumnę tabeli
                        if (ReportDate != null)
                        {
                            DataColumn column = new DataColumn("DATE", typeof(string));
                            column.DefaultValue = getDateFromFileName(Path.GetFileName(file), ReportDate);
                            dt.Columns.Add(column);
                            if (!flag_date)
                            {
                                PSAHeaders.Add(Parse("DATE"));
                                flag_date = true;
                            }
                        }

                        // Jeżeli plik Configa zawierał dodatkowe parametry, Extraktor wstawi je do ostatnich kolumn tabeli
                        if (Params != null)
                        {

                            foreach (Parameter param in Params)
                            {
                                DataColumn column = new DataColumn(param.ParamSQLMap, typeof(string));
                                column.DefaultValue = param.ParamValue;
                                dt.Columns.Add(column);
                                if (!flag_params)
                                {
                                    PSAHeaders.Add(Parse(param.ParamSQLMap));
                                }
                            }
                            flag_params = true;
                        }

                        #endregion

                        // jeżeli wszystko poszło zgodnie z planem dołącz dane do zbiorczej DataTable
                        if (dTable.Rows.Count == 0)
                            dTable = dt;
                        else
                            dTable.Merge(dt);
                    }
                }
                // The boolean returned by moveToArchive is not used here, so rows from a file that
                // failed to move are still returned, unlike in getDataSet.
                foreach (string file in filesToArchive)
                {
                    moveToArchive(ArchivePath, file);
                }
                if (dTable.Rows.Count == 0)
                    return null;
                else
                {
                    if (dTable != null)
                        log.Info("Proces wczytywania danych do DataTable zostal zakonczony. Wczytano " + dTable.Rows.Count + " rekordow z " + tableCount + " plikow");
                    else
                        log.Warn("Proces wczytywania danych do DataTable zostal zakonczony. NIE wczytano rekordów.");
                    return dTable;
                }
            }
            catch (Exception e)
            {
                log.Error(e.Message);
                log.Error(e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Returns true only when the line has the same number of fields as HeaderPattern and each
        /// field equals its counterpart in order, compared ordinally and ignoring case. For
        /// example, ["id","NAME"] matches ["ID","Name"].
        /// </summary>
        public bool HeaderComparison(string[] dataLine)
        {
            List<string> unknownSourceHeader = dataLine.ToList();
            if (HeaderPattern.SequenceEqual(unknownSourceHeader, StringComparer.OrdinalIgnoreCase))
                return true;
            return false;
        }


        /// <summary>
        /// Unlike the constructor's header loop, this keeps apostrophes in the input and only wraps
        /// it in single quotes for Header.
        /// </summary>
        public PSAHeader Parse(string input)
        {
            try
            {
                PSAHeader output = new PSAHeader();
                output.Header = "'" + input + "'";
                output.SQLMap = input;
                return output;
            }
            catch { throw; }
        }

        /// <summary>
        /// Cuts length iReportDate[1] starting at index iReportDate[0]; for example
        /// "data_12345678.csv" with [5, 8] gives "12345678". A name too short throws
        /// ArgumentOutOfRangeException, which getDataSet turns into a null result.
        /// </summary>
        public string getDateFromFileName(string sFileName, int[] iReportDate)
        {
            try
            {
                return sFileName.Substring(iReportDate[0], iReportDate[1]);
            }
            catch { throw; }
        }

        /// <summary>
        /// Sprawdza czy podany sLine jest linijką zawierającą wartości do zaimportowania.
        /// </summary>
        /// <param name="sLine"></param>
        public bool IsDataLine(string sLine)
        {
            // A line counts as non-data if it begins with any configured prefix.
            // StartsWith(string) uses a culture-sensitive, case-sensitive comparison. With no
            // NotDataLine configured, every line is data.
            if (NotDataLine != null)
            {
                try
                {
                    foreach (string linia in NotDataLine)
                    {
                        if (sLine.StartsWith(linia))
                            return false;
                    }
                    return true;
                }
                catch
                {
                    throw;
                }
            }
            else
                return true;
        }


        /// <summary>
        /// On a mismatch it logs a warning and returns false; the caller decides whether the file
        /// is skipped.
        /// </summary>
        public bool NumberOfColumnsCheck(string[] dataLine, int expectedColCount)
        {
            if (expectedColCount == dataLine.Length)
                return true;
            else
            {
                log.Warn("Liczba kolumn z configu (" + expectedColCount + ") nie pokrywa sie z liczba kolumn z pliku (" + dataLine.Length + "). Plik nie zostanie wczytany.");
                return false;
            }
        }

        /// <summary>
        /// Delegates to the download implementation that the constructor chose from DownloadType.
        /// </summary>
        public void download()
        {
            DownloadInterface.DownloadFile();
        }

        public void unpack(string spath, string smask)
        {
            try
            {
                // rozpakowane pliki trafiają do folderu źródła, więc musi istnieć przed rozpakowaniem
                if (!Directory.Exists(spath))
                {
                    Directory.CreateDirectory(spath);
                }
                UnpackInterface.UnpackFile(spath, smask);
            }
            catch { throw; }
        }

        /// <summary>
        /// Uses Excel through COM interop to save a .xlsx copy next to the file and then deletes
        /// the .xlsb. This is why getDataSet archives the .xlsx path when the original no longer
        /// exists. The extension check is case-sensitive, so ".XLSB" is not converted.
        /// </summary>
        public void ConvertXLSBtoXLSX(string filePath)
        {
            try
            {
                if (Path.GetExtension(filePath) == ".xlsb")
                {
                    Microsoft.Office.Interop.Excel.Application excelApp = new Microsoft.Office.Interop.Excel.Application();
                    Microsoft.Office.Interop.Excel._Workbook wb = null;
                    try
                    {
                        wb = excelApp.Workbooks.Open(filePath);
                        wb.SaveAs(Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath)) + ".xlsx", Microsoft.Office.Interop.Excel.XlFileFormat.xlOpenXMLWorkbook);
                    }
                    finally
                    {
                        // The workbook is closed and Excel quit even if Open or SaveAs throws; the
                        // original is deleted only after a successful save.
                        wb?.Close();
                        excelApp.Quit();
                    }

                    File.Delete(filePath);
                }
            }
            catch { throw; }
        }

        public List<PSAHeader> GetPSAHeaders()
        {
            return PSAHeaders;
        }

        /// <summary>
        /// A missing folder is created, so a first run returns an empty list instead of throwing.
        /// Directory.GetFiles applies the Windows mask rules, where "*.xls" also matches ".xlsx"
        /// files.
        /// </summary>
        public string[] GetFileListByMask(string sSourcePath, string sSourceFileMask)
        {
            try
            {
                if (!Directory.Exists(sSourcePath))
                {
                    Directory.CreateDirectory(sSourcePath);
                }

                var fileList = Directory.GetFiles(sSourcePath, sSourceFileMask);

                foreach (string file in fileList)
                {
                    log.Debug("Znaleziono plik " + Path.GetFileName(file) + " o poprawnej masce w " + sSourcePath + ".");
                }

                return fileList;
            }
            catch { throw; }
        }

        /// <summary>
        /// Returns false only when an exception occurs. An existing file with the same name in the
        /// archive is deleted first so the move can overwrite it, and a source file that no longer
        /// exists still counts as success.
        /// </summary>
        public bool moveToArchive(string sPath, string sFile)
        {
            try
            {
                if (!Directory.Exists(sPath))
                {
                    Directory.CreateDirectory(sPath);
                    log.Info("Utworzono katalog " + sPath + ".");
                }

                if (File.Exists(sFile))
                {
                    string destFile = System.IO.Path.Combine(sPath, Path.GetFileName(sFile));

                    if (File.Exists(destFile))
                    {
                        File.Delete(destFile);
                        log.Info("Plik " + destFile + " został usuniety z archiwum");
                    }
                    File.Move(sFile, destFile);
                    log.Info("Plik " + destFile + " został przeniesiony do archiwum");
                }
                else
                   log.Debug("Plik ktory chcesz przeniesc do archiwum nie istniej -" + sFile);
                return true;
            }
            catch(Exception e) {
                log.Error("Plik " + sFile + " nie został przeniesiony do archiwum - " + e.Message);
                return false;
            }
        }

        public string[] getHeaderPattern()
        {
            return HeaderPattern;
        }

        /// <summary>
        /// Each row is turned into one string by adding every cell followed by ";". For example,
        /// cells "#" and "x" give "#;x;", and a DBNull cell adds an empty string. IsDataLine's
        /// prefix test is then applied to that string.
        /// </summary>
        public void removeNotDataLines(DataTable dTable)
        {
            try {
                List<int> indexToDel = new List<int>();

                for (int i = 0; i < dTable.Rows.Count; i++)
                {
                    string joinRow = null;
                    foreach (DataColumn col in dTable.Columns)
                    {
                        joinRow += dTable.Rows[i][col] + ";";
                    }
                    if(!IsDataLine(joinRow))
                    {
                        indexToDel.Add(i);
                    }
                    
                }

                // Indexes were collected in ascending order, so removal runs from the last one
                // back, keeping the earlier indexes valid.
                for (int i = indexToDel.Count; i > 0; i--)
                {
                    dTable.Rows.RemoveAt(indexToDel[i - 1]);
                }

                log.Debug("Z tabeli usunieto " + indexToDel.Count + " rekordów.");
            }
            catch
            {
                throw;
            }
        }
    }
}
