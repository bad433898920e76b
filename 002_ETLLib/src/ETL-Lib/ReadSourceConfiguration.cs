/*
 * Turns a set of source config XML files into IImportSource objects. Each file is loaded,
 * validated against the XML schema held in the project resources, and passed to
 * ImportSourceCreator. Files that fail to load, validate or build are logged and skipped. A source
 * whose name or PSA target table repeats an earlier one is dropped, so the earlier file in the
 * list wins. The list is built once in the constructor and handed out by GetImportSourceList, and
 * SourceInfo is the small display record ImportData makes from each source.
 */
using ETL.SOURCE;
using Logs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Schema;

namespace ETL
{
    class ReadSourceConfiguration
    {
        private static readonly log4net.ILog log = LogHelper.GetLogger();
        private string ConfigPath;
        private string ConfigFileMask;
        private List<string> ConfigFilesPaths;
        private List<IImportSource> sources;
        private XmlSchemaSet schema;

        #region Constructors
        public ReadSourceConfiguration(List<string> ConfigFiles)
        {
            // The schema must be loaded before CreateImportSourceList, which validates every file
            // against it.
            schema = loadSchema();
            ConfigFilesPaths = ConfigFiles;
            sources = CreateImportSourceList();
        }
        public ReadSourceConfiguration(string ConfigFolderPath, string ConfigFileMask)
        {
            ConfigPath = ConfigFolderPath;
            this.ConfigFileMask = ConfigFileMask;
            schema = loadSchema();
            ConfigFilesPaths = ConfigFilesListCreation();
            sources = CreateImportSourceList();
        }

        #endregion

        private List<string> ConfigFilesListCreation()
        {
            return Directory.GetFiles(ConfigPath, ConfigFileMask).ToList(); ;
        }

        /* Gets list of Import Sources from configuration files */
        private List<IImportSource> CreateImportSourceList()
        {
            var sources = new List<IImportSource>();
            // Files are handled in list order, which decides which duplicate survives.
            foreach (string item in ConfigFilesPaths)
            {
                var source = CreateImportSource(item);

                if (source != null)
                {
                    bool create = true;

                    foreach (var addedSource in sources)
                    {
                        // A match on either the PSA target table or the name is enough to skip the
                        // new source.
                        if (addedSource.getPSATargetTable() == source.getPSATargetTable() || addedSource.getName() == source.getName())
                        {
                            create = false;
                        }
                    }

                    if (create == true)
                    {
                        sources.Add(source);
                    }
                    else
                    {
                        log.Warn("Żródło: " + source.getName() + " zostało pominiete z powodu występowania żródła o tej samej nazwie lub tej samej nazwie tabeli PSA.");
                    }
                }
            }
            return sources;
        }
        /* Creates new Import Source */
        private IImportSource CreateImportSource(string configXMLfile)
        {
            bool poprawnyXML = true;
            XDocument XML;
            try
            {
                XML = XDocument.Load(configXMLfile);
                // With a handler supplied, validation problems are reported to it instead of
                // thrown, so the flag records whether any error occurred anywhere in the document.
                XML.Validate(schema, (o, e) =>
                {
                    log.Error("Plik: " + configXMLfile + " zostanie pominiety " + e.Message);
                    poprawnyXML = false;
                });
                if (poprawnyXML == false)
                {
                    return null;
                }
                else
                {
                    return ImportSourceCreator.createSourceType(XML);
                }
            }
            catch (Exception e)
            {

                // Any exception, from loading, validation or building the source, is logged and
                // turns into null, which CreateImportSourceList skips.
                log.Error("Plik: " + configXMLfile + " zostanie pominiety " + e.Message);
                log.Error(e.StackTrace);
                poprawnyXML = false;
                return null;
            }
        }

        //  Returns: List of IImportSource
        public List<IImportSource> GetImportSourceList()
        {
            return this.sources;
        }

        private XmlSchemaSet loadSchema()
        {
            XmlSchemaSet schemaSet = new XmlSchemaSet();

            string xml_schema = ETL_Lib.Properties.Resources.XMLSchema;
            // The schema is added with an empty target namespace, so it applies to config files
            // whose elements have no namespace.
            schemaSet.Add("", System.Xml.XmlReader.Create(new StringReader(xml_schema)));

            return schemaSet;
        }
    }

    /* Simplified source info */
    public class SourceInfo
    {
        // nazwa żródła danych - może to być np. nazwa pliku
        public string SourceName { get; set; }

        // metoda ToString zwraca właśnie SourceName co daje możliwość wyświetlenia jako string
        public override string ToString()
        {
            return SourceName;
        }
        // HashCode, który pomoże w odszukaniu konkretnego Importu w ListView
        public int HashCode { get; set; }

        // flaga określająca czy wybrane do importu
        public bool toImport { get; set; }

    }
}
