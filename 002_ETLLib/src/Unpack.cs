/*
 * Extracts archived source files from a configured folder into the source folder before import.
 * UnpackCreator chooses a ZIP, RAR or 7z handler from the source section's UnpackType and falls
 * back to UnpackDefault for any other value. The ZIP and RAR handlers read their settings from the
 * child element named "Unpack" plus the type. They scan CompressedPath for archives matching
 * CompressedFileMask and extract the entries whose names match the source mask, which Wildcard
 * converts to a regex. A timestamp is added to each extracted name, and each archive is deleted
 * after processing.
 */
using log4net;
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Ionic.Zip;
using SevenZip;
using System.Linq;
using SharpCompress.Archives;
using SharpCompress.Archives.Rar;

namespace ETL.SOURCE.UNPACK
{
    static class UnpackCreator
    {
        public static IUnpack CreateUnpackType(XDocument XML)
        {
            try
            {
                string sClassName = "SourceConfig" + XML.Element("Source").Element("SourceType").Value;
                // A missing UnpackType element throws a NullReferenceException, which is rethrown
                // to the SourceConfigFile constructor.
                string unpackType = XML.Element("Source").Element(sClassName).Element("UnpackType").Value;
                switch (unpackType)
                {
                    case "ZIP":
                        return new UnpackZIP(XML);
                    case "RAR":
                        return new UnpackRAR(XML);
                    case "SEVENZ":
                        return new UnpackSEVENZ(XML);
                    default:
                        // Any unlisted value, including empty text, falls back to UnpackDefault.
                        return new UnpackDefault();
                }
            }
            catch
            {
                throw;
            }
        }
    }

    /// <summary>
    /// A Regex built from a file mask, so archive entry names can be tested with the same mask used
    /// for the source folder.
    /// </summary>
    class Wildcard : Regex
    {
        public Wildcard(string pattern)
            : base(WildcardToRegex(pattern))
        {
        }

        public Wildcard(string pattern, RegexOptions options)
            : base(WildcardToRegex(pattern), options)
        {
        }

        /// <summary>
        /// Escapes the mask and then turns the escaped * and ? back into .* and a single-character
        /// dot, anchored at both ends. For example, "rep*.csv" becomes ^rep.*\.csv$, which matches
        /// "rep_01.csv" but not "xrep.csv".
        /// </summary>
        public static string WildcardToRegex(string pattern)
        {
            return "^" + Regex.Escape(pattern).
                Replace("\\*", ".*").
                Replace("\\?", ".") + "$";
        }
    }

    class UnpackZIP : IUnpack
    {
        string CompressedPath;
        string CompressedFileMask;
        string UnpackPassword;
        private static readonly ILog log = Logs.LogHelper.GetLogger();

        public UnpackZIP(XDocument XML)
        {
            try
            {
                string sClassName = "SourceConfig" + XML.Element("Source").Element("SourceType").Value;
                // Settings come from Source/SourceConfig<type>/Unpack<UnpackType>, which for ZIP
                // is the UnpackZIP element.
                CompressedPath = XML.Element("Source").Element(sClassName).Element("Unpack" + XML.Element("Source").Element(sClassName).Element("UnpackType").Value).Element("CompressedPath").Value;
                CompressedFileMask = XML.Element("Source").Element(sClassName).Element("Unpack" + XML.Element("Source").Element(sClassName).Element("UnpackType").Value).Element("CompressedFileMask").Value;
                try
                {
                    // The password element is optional; when it is missing, an empty string is
                    // stored.
                    UnpackPassword = XML.Element("Source").Element(sClassName).Element("Unpack" + XML.Element("Source").Element(sClassName).Element("UnpackType").Value).Element("UnpackPassword").Value;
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

        public void UnpackFile(string sSourcePath, string SourceFileMask)
        {
            try
            {
                Wildcard fileCheck;

                log.Debug("Rozpoczecie procesu rozpakowywania plików ZIP.");

                if (!Directory.Exists(CompressedPath))
                {
                    Directory.CreateDirectory(CompressedPath);
                    log.Debug("Utworzono katalog " + CompressedPath + ".");
                }

                DirectoryInfo hdDirectoryInWhichToSearch = new DirectoryInfo(CompressedPath);
                FileInfo[] filesInDir = hdDirectoryInWhichToSearch.GetFiles(CompressedFileMask);

                foreach (FileInfo foundFile in filesInDir)
                {
                    string fullName = foundFile.FullName;
                    log.Debug("Znaleziono plik " + foundFile + " o poprawnej masce.");

                    using (ZipFile zip = ZipFile.Read(fullName))
                    {
                        if (UnpackPassword != null)
                        {
                            zip.Password = UnpackPassword;
                            zip.Encryption = EncryptionAlgorithm.PkzipWeak;
                        }

                        for (int i = 0; i < zip.Count; i++)
                        {
                            // The case-insensitive mask is tested against the entry's FileName
                            // exactly as stored in the archive.
                            fileCheck = new Wildcard(SourceFileMask, RegexOptions.IgnoreCase);

                            if (fileCheck.IsMatch(zip[i].FileName))
                            {
                                string newPath = string.Format("{0}{1}", CompressedPath, zip[i].FileName);
                                // The new name inserts an underscore and a timestamp down to
                                // milliseconds before the extension, so "data.csv" becomes "data_"
                                // plus the timestamp plus ".csv". This keeps repeated runs from
                                // colliding.
                                string newFileName = string.Format("{0}_{1}{2}", Path.GetFileNameWithoutExtension(newPath),
                                            DateTime.Now.ToString("yyyy-MM-dd_HHmmssfff"), Path.GetExtension(newPath));

                                // Renaming the entry before Extract makes it extract under the new
                                // name; ExtractExistingFileAction.Throw fails if that file already
                                // exists.
                                zip[i].FileName = newFileName;
                                zip[i].Extract(CompressedPath, ExtractExistingFileAction.Throw);
                                // The paths are joined by plain concatenation, so both
                                // CompressedPath and sSourcePath must end with a directory
                                // separator.
                                File.Move(CompressedPath + zip[i].FileName, sSourcePath + zip[i].FileName);
                                log.Debug("Plik " + zip[i].FileName + " zawarty w pliku " + foundFile + ", o zgodnej z configiem masce, zostal wypakowany i zapisany do " + sSourcePath + ".");
                            }
                        }
                    }
                    // The archive is deleted once all its entries have been checked, even if none
                    // matched the mask.
                    foundFile.Delete();
                    log.Debug("Plik " + foundFile + " zostal usuniety.");
                }
                log.Debug("Zakonczenie procesu wypakowywania plikow ZIP.");
            }
            catch
            {
                throw;
            }
        }
    }

    /// <summary>
    /// Extracts RAR archives through SharpCompress. No password setting is read for this format.
    /// </summary>
    class UnpackRAR : IUnpack
    {
        string CompressedPath;
        string CompressedFileMask;
        private static readonly ILog log = Logs.LogHelper.GetLogger();

        public UnpackRAR(XDocument XML)
        {
            try
            {
                string sClassName = "SourceConfig" + XML.Element("Source").Element("SourceType").Value;
                CompressedPath = XML.Element("Source").Element(sClassName).Element("Unpack" + XML.Element("Source").Element(sClassName).Element("UnpackType").Value).Element("CompressedPath").Value;
                CompressedFileMask = XML.Element("Source").Element(sClassName).Element("Unpack" + XML.Element("Source").Element(sClassName).Element("UnpackType").Value).Element("CompressedFileMask").Value;
            }
            catch
            {
                throw;
            }
        }

        //Rozpakuj pliki RAR z katalogu CompressedPath o masce oraz zapisz w katalogu SourcePath
        public void UnpackFile(string sSourcePath, string SourceFileMask)
        {
            // Unlike the ZIP handler, this method has no catch, so exceptions propagate directly.
            log.Debug("Rozpoczecie procesu rozpakowywania plików RAR.");

            if (!Directory.Exists(CompressedPath))
            {
                Directory.CreateDirectory(CompressedPath);
                log.Debug("Utworzono katalog " + CompressedPath + ".");
            }

            foreach (FileInfo foundFile in new DirectoryInfo(CompressedPath).GetFiles(CompressedFileMask))
            {
                log.Debug("Znaleziono plik " + foundFile + " o poprawnej masce.");
                Wildcard fileCheck = new Wildcard(SourceFileMask, RegexOptions.IgnoreCase);

                using (IArchive rar = RarArchive.OpenArchive(foundFile.FullName, null))
                {
                    // Directory entries are skipped. Backslashes are turned into '/' so that
                    // Path.GetFileName strips the folder part whatever separator the archive uses,
                    // and the mask is tested against the bare file name only.
                    foreach (IArchiveEntry entry in rar.Entries.Where(e => !e.IsDirectory && fileCheck.IsMatch(Path.GetFileName(e.Key.Replace('\\', '/')))))
                    {
                        string fileName = Path.GetFileName(entry.Key.Replace('\\', '/'));
                        string newFileName = string.Format("{0}_{1}{2}", Path.GetFileNameWithoutExtension(fileName),
                                    DateTime.Now.ToString("yyyy-MM-dd_HHmmssfff"), Path.GetExtension(fileName));
                        // The entry is written directly into the source folder under its
                        // timestamped name; sSourcePath must end with a directory separator.
                        entry.WriteToFile(sSourcePath + newFileName, null);
                        log.Debug("Plik " + fileName + " zawarty w pliku " + foundFile + ", o zgodnej z configiem masce, zostal wypakowany i zapisany do " + sSourcePath + ".");
                    }
                }
                // The archive is deleted after its matching entries are written, whether or not
                // any matched.
                foundFile.Delete();
                log.Debug("Plik " + foundFile + " zostal usuniety.");
            }
            log.Debug("Zakonczenie procesu wypakowywania plikow RAR.");
        }
    }
}
