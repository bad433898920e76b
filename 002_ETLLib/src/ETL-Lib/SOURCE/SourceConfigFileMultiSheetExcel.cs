/*
 * Imports several sheets of one downloaded Excel workbook as separate sources that act as a
 * family. Every config sharing the file mask passed to the constructor joins the same
 * MultiSheetFamily, held in a static dictionary. The first member to run getDataSet has the family
 * download and unpack the source files, then cut each member's sheet into its own small .xlsx and
 * point that member's file mask at it. Each member then reads its small file through the base
 * Excel loader. After the last member, the small files are deleted and, if all succeeded, the
 * originals are archived and the masks restored.
 */
using ETL.PSADataProcess;
using SRTools;
using S22.Imap;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using log4net;

namespace ETL.SOURCE
{
    internal class SourceConfigFileMultiSheetExcel : SourceConfigFileExcel, IImportSource
    {
        public MultiSheetFamily Family { get; set; }
        public bool isMerge { get; set; }


        public string CreateTableQuery { get; set; }

        public string AppendTableQuery { get; set; }

        public string DropSmallTablesQuery { get; set; }

        public string UpdateTechTableQuery { get; set; }

        public String MergedTableName { get; set; }

        public SourceConfigFileMultiSheetExcel(XDocument XML, string fileMask) : base(XML)
        {
            // Joining the family happens at construction, so the family size is the number of
            // sources built for this mask.
            this.Family = MultiSheetFamilies.getFamily(fileMask);
            this.Family.ConfigFiles.Add(this);

            isMerge = false;
            // The element path is fixed to SourceConfigFileMultiSheetExcel here; for any MergeType
            // other than 'Merge' the query properties stay null.
            if (XML.Element("Source").Element("SourceConfigFileMultiSheetExcel").Element("MergeType").Value == "Merge")
            {
                isMerge = true;

                // Each query is read from the file its path names; a missing file throws out of
                // the constructor.
                CreateTableQuery = ReadQueryFromFile(XML.Element("Source").Element("SourceConfigFileMultiSheetExcel").Element("Merge").Element("CreateTableQueryPath").Value);
                AppendTableQuery = ReadQueryFromFile(XML.Element("Source").Element("SourceConfigFileMultiSheetExcel").Element("Merge").Element("AppendTableQueryPath").Value);
                DropSmallTablesQuery = ReadQueryFromFile(XML.Element("Source").Element("SourceConfigFileMultiSheetExcel").Element("Merge").Element("DropSmallTablesQueryPath").Value);
                UpdateTechTableQuery = ReadQueryFromFile(XML.Element("Source").Element("SourceConfigFileMultiSheetExcel").Element("Merge").Element("UpdateTechTableQueryPath").Value);
                MergedTableName = XML.Element("Source").Element("SourceConfigFileMultiSheetExcel").Element("Merge").Element("MergedTableName").Value;
            }
        }
        internal static class MultiSheetFamilies
        {
            /// <summary>
            /// Static, so families persist for the life of the process and are shared by every
            /// ImportData instance.
            /// </summary>
            public static Dictionary<string, MultiSheetFamily> Families;
            public static MultiSheetFamily getFamily(string FamilyName)
            {
                if (MultiSheetFamilies.Families == null)
                {
                    MultiSheetFamilies.Families = new Dictionary<string, MultiSheetFamily>();
                }

                if (!MultiSheetFamilies.Families.ContainsKey(FamilyName))
                {
                    MultiSheetFamilies.Families.Add(FamilyName, new MultiSheetFamily());
                }

                return MultiSheetFamilies.Families[FamilyName];
            }
        }

        private string ReadQueryFromFile(string path)
        {
            FileStream fileStream = new FileStream(path, FileMode.Open);
            StreamReader streamReader = new StreamReader(fileStream);
            string query = streamReader.ReadToEnd();
            fileStream.Dispose();
            streamReader.Dispose();
            return query;
        }

        public override DataSet getDataSet()
        {
            // The counter rises before loading, so the check below counts this member even if its
            // load fails.
            Family.increaseCounter();
            // Only the first member to run in a round downloads and splits; later members find the
            // flag already set.
            if (!Family.isDownloadedAndUnpacked)
            {
                Family.downloadAndUnpack();
            }
            // The base loader reads by SourceFileMask, which splitFile has pointed at this
            // member's small file.
            DataSet dataSet = base.getDataSet();
            if (dataSet != null)
            {
                Family.datasets.Add(dataSet);
            }

            if (dataSet == null)
            {
                Family.familySuccess = false;
            }

            // Only the last member of the family reaches this block, for example the third call
            // for a family of three.
            if (Family.numberOfProcessedFiles == Family.ConfigFiles.Count)
            {
                Family.deleteSmallFiles();
                if (Family.familySuccess == true)
                {
                    // originFileMask is used because splitFile overwrote every member's
                    // SourceFileMask, the base one included.
                    var Files = GetFileListByMask(this.SourcePath, Family.originFileMask);
                    foreach (var file in Files)
                        moveToArchive(this.ArchivePath, file);
                    // Clearing the flag and restoring the masks lets the next round download and
                    // split again.
                    Family.isDownloadedAndUnpacked = false;
                    foreach (SourceConfigFileMultiSheetExcel config in Family.ConfigFiles)
                    {
                        config.SourceFileMask = Family.originFileMask;
                    }
                }
            }
            return dataSet;
        }

        public void downloadAndUnpack()
        {
            download();
            unpack(SourcePath, SourceFileMask);
            if (InteropAllowed)
            {
                foreach (var file in GetFileListByMask(SourcePath, SourceFileMask))
                {
                    ConvertXLSBtoXLSX(file);
                }
            }
        }

        internal class MultiSheetFamily
        {
            /// <summary>
            /// Members in construction order; the first becomes baseConfig.
            /// </summary>
            public List<SourceConfigFileMultiSheetExcel> ConfigFiles;
            public bool isDownloadedAndUnpacked;
            public SourceConfigFileMultiSheetExcel baseConfig;
            public List<string> smallFilesNames;
            public int numberOfProcessedFiles;
            public string originFileMask;
            public List<DataSet> datasets;
            /// <summary>
            /// Starts true and is cleared by any member whose data set comes back null.
            /// </summary>
            public bool familySuccess = true;

            public MultiSheetFamily()
            {
                ConfigFiles = new List<SourceConfigFileMultiSheetExcel>();
            }

            public void downloadAndUnpack()
            {
                datasets = new List<DataSet>();
                baseConfig = ConfigFiles.First();
                // Saved before splitFile, which also overwrites baseConfig's own mask because
                // baseConfig is a member too.
                originFileMask = baseConfig.SourceFileMask;
                baseConfig.downloadAndUnpack();
                splitFile();
                isDownloadedAndUnpacked = true;
            }

            public void splitFile()
            {
                smallFilesNames = new List<string>();
                foreach (var currentFile in baseConfig.GetFileListByMask(
                    baseConfig.SourcePath,
                    baseConfig.SourceFileMask))
                {
                    ExcelSheetToFile toExcel = new ExcelSheetToFile();
                    toExcel.openWorkBook(currentFile);
                    try
                    {
                        foreach (var config in ConfigFiles)
                        {
                            // extractExcelSheetToFile writes the member's SheetName into
                            // SourcePath and returns the file name, which deleteSmallFiles later
                            // joins with SourcePath.
                            string smallFileName = toExcel.extractExcelSheetToFile(
                                config.SheetName,
                                config.getName(),
                                baseConfig.SourcePath
                                );
                            smallFilesNames.Add(smallFileName);
                            // A member named 'Sales' gets the mask 'Sales*.xlsx'.
                            config.SourceFileMask = config.getName() + "*.xlsx";
                        }
                    }
                    finally
                    {
                        toExcel.closeWorkbook();
                    }
                }
            }

            public void increaseCounter()
            {
                this.numberOfProcessedFiles++;
            }

            internal void deleteSmallFiles()
            {
                foreach (string file in this.smallFilesNames)
                {
                    System.IO.File.Delete(Path.Combine(baseConfig.SourcePath, file));
                }
            }
            public void DeleteStageTables()
            {
                // The ImportData constructor does the work: it loads ETLConfig.xml and drops the
                // stage tables of the collected data sets; the instance is not kept.
                ImportData source = new ImportData(datasets);
            }
        }
    }
}
