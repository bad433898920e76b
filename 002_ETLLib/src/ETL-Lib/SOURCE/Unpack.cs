/*
 * Extracts source files from 7z-format archives as the step between download and import.
 * UnpackSEVENZ reads the archive folder, the archive mask and an optional password from the config
 * section named "Unpack" plus the UnpackType. UnpackFile opens each archive in CompressedPath
 * matching that mask and extracts every entry whose name matches SourceFileMask under a
 * timestamped name. It moves those files into sSourcePath and then deletes the archive.
 * UnpackDefault does nothing, for configs without an unpack step.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SevenZip;
using log4net;

namespace ETL.SOURCE.UNPACK
{
    interface IUnpack
    {
        void UnpackFile(string sSourcePath, string SourceFileMask);
    }

    

    class UnpackSEVENZ : IUnpack
    {
        static readonly ILog log = Logs.LogHelper.GetLogger();
        private string CompressedPath;
        private string CompressedFileMask;
        private string UnpackPassword;

        public UnpackSEVENZ(XDocument XML)
        {
            try
            {
                string SecName = "SourceConfig" + XML.Element("Source").Element("SourceType").Value;
                CompressedPath = XML.Element("Source").Element(SecName).Element("Unpack" + XML.Element("Source").Element(SecName).Element("UnpackType").Value).Element("CompressedPath").Value;
                CompressedFileMask = XML.Element("Source").Element(SecName).Element("Unpack" + XML.Element("Source").Element(SecName).Element("UnpackType").Value).Element("CompressedFileMask").Value;
                try
                {
                    // The password element is optional; if it is missing, the inner catch leaves
                    // an empty string, which is passed to the extractor as the archive password.
                    UnpackPassword = XML.Element("Source").Element(SecName).Element("Unpack" + XML.Element("Source").Element(SecName).Element("UnpackType").Value).Element("UnpackPassword").Value;
                }
                catch
                {
                    UnpackPassword = string.Empty;
                }
            }
            catch
            {
                throw;
            }
        }
        //Rozpakuj pliki z katalogu CompressedPath o masce oraz zapisz w katalogu SourcePath
        public void UnpackFile(string sSourcePath, string SourceFileMask)
        {
            try
            {
                log.Debug("Rozpoczecie procesu rozpakowywania plików 7z.");

                //Załadowanie biblioteki 7za.dll dostarczonej we wraz z biblioteką
                SevenZipCompressor.SetLibraryPath(Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "7za.dll"));
                //Jeżeli nie istnieje, utwórz katalog plików 7z
                if ((System.IO.Directory.Exists(this.CompressedPath) == false))
                {
                    System.IO.Directory.CreateDirectory(this.CompressedPath);
                    log.Debug("Utworzono katalog " + this.CompressedPath + ".");
                }

                DirectoryInfo CompressedDirectory = new DirectoryInfo(this.CompressedPath);
                // GetFiles applies CompressedFileMask as a file-system pattern with * and ?, while
                // entries inside the archive are matched with the Wildcard class below, ignoring
                // case.
                foreach (FileInfo CompressedFile in CompressedDirectory.GetFiles(CompressedFileMask))
                {
                    log.Debug("Znaleziono plik " + CompressedFile + " o poprawnej masce.");

                    using (SevenZipExtractor extractor = new SevenZipExtractor(CompressedFile.FullName, UnpackPassword))
                    {
                        for (int i = 0; i < extractor.ArchiveFileNames.Count; i++)
                        {
                            Wildcard SourceFile = new Wildcard(SourceFileMask, RegexOptions.IgnoreCase);
                            if (SourceFile.IsMatch(extractor.ArchiveFileNames[i]))
                            {
                                String fileName = String.Format("{0}{1}", this.CompressedPath, extractor.ArchiveFileNames[i]); //Full path  
                                // Uses the 24-hour "HH" pattern, so "data.csv" becomes
                                // "data_<timestamp>.csv"; entries extracted in different
                                // milliseconds get different names.
                                String DestFileName = String.Format("{0}_{1}{2}", Path.GetFileNameWithoutExtension(fileName), DateTime.Now.ToString("yyyy-MM-dd_HHmmssfff"), Path.GetExtension(fileName));
                                // The entry is first written into CompressedPath, and the stream
                                // must be closed before File.Move, since an open handle blocks the
                                // move.
                                FileStream fs = File.OpenWrite(System.IO.Path.Combine(this.CompressedPath, DestFileName));
                                extractor.ExtractFile(extractor.ArchiveFileNames[i], fs);
                                fs.Close();
                                // sSourcePath is concatenated directly, so it must end with a
                                // directory separator.
                                File.Move(System.IO.Path.Combine(this.CompressedPath, DestFileName), sSourcePath + DestFileName);
                                log.Debug("Plik " + extractor.ArchiveFileNames[i] + " zawarty w pliku " + CompressedFile + ", o zgodnej z configiem masce, zostal wypakowany i zapisany do " + sSourcePath + ".");
                            }
                        }                        
                    }                    
                    // Runs after all entries are checked, even if none matched the mask. An
                    // exception earlier in the loop skips this, leaving the archive to be
                    // processed on the next run.
                    CompressedFile.Delete();
                    log.Debug("Plik " + CompressedFile + " zostal usuniety.");
                }
                log.Debug("Zakonczenie procesu wypakowywania plikow 7z.");
            }
            catch { throw; }
        }
    }

    class UnpackDefault : IUnpack
    {
        public void UnpackFile(string sSourcePath, string SourceFileMask)
        {

        }
    }
}
