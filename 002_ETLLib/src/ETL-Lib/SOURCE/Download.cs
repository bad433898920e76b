/*
 * Builds a download step from an XML source description and, for the email variant, copies
 * matching attachments from an IMAP mailbox into a local folder. DownloadCreator joins
 * "SourceConfig" with Source/SourceType to name the config section, then picks an implementation
 * by its DownloadType value; the FTP and default variants do nothing when DownloadFile runs.
 * DownloadEmail reads its settings from the child element named "Download" plus the DownloadType.
 * During DownloadFile, the IMAP fetch consults the AttachmentFilter delegate for each body part,
 * which queues accepted parts in attachmentsToSave. After each matching attachment is written to
 * disk, its queued part is removed and a line is appended to a per-config processed-emails file,
 * so later runs skip attachments already recorded with the same name and size.
 */
using Logs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using log4net;
using S22.Imap;
using ETL.SOURCE.UNPACK;
using System.Xml;

namespace ETL.SOURCE.DOWNLOAD
{
    /// <summary>
    /// Common entry point for the first ETL step; callers run DownloadFile before any unpacking or
    /// import.
    /// </summary>
    interface IDownload
    {
        void DownloadFile();
    }

    static class DownloadCreator
    {
        /// <summary>
        /// For SourceType "FileExcel" the section is "SourceConfigFileExcel". The DownloadType text
        /// is matched case-sensitively, so any value other than exactly "FTP" or "EMAIL" gives the
        /// no-op DownloadDefault. A missing element throws NullReferenceException to the caller.
        /// </summary>
        public static IDownload CreateDownloadType(XDocument XML)
        {
            try
            {
                string SecName = "SourceConfig" + XML.Element("Source").Element("SourceType").Value;
                switch (XML.Element("Source").Element(SecName).Element("DownloadType").Value)
                {
                    case "FTP": return new DownloadFTP(XML);
                    case "EMAIL": return new DownloadEmail(XML);
                    default: return new DownloadDefault();
                }
            }
            catch { throw; }
        }
    }

    class DownloadFTP : IDownload
    {
        private string DownloadPath;
        private string DownloadFileMask;

        public DownloadFTP(XDocument XML)
        {
            try
            {
                string SecName = "SourceConfig" + XML.Element("Source").Element("SourceType").Value;
                // The settings live under "Download" plus the DownloadType, which is "DownloadFTP"
                // here, because the factory creates this class only for that value.
                DownloadFileMask = XML.Element("Source").Element(SecName).Element("Download" + XML.Element("Source").Element(SecName).Element("DownloadType").Value).Element("DownloadFileMask").Value;
                DownloadPath = XML.Element("Source").Element(SecName).Element("Download" + XML.Element("Source").Element(SecName).Element("DownloadType").Value).Element("DownloadPath").Value;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Empty body, so choosing FTP transfers nothing and leaves DownloadPath untouched.
        /// </summary>
        public void DownloadFile()
        {
        }
    }

    class DownloadEmail : IDownload
    {
        static readonly ILog log = LogHelper.GetLogger();
        private string DownloadPath;
        private string AttachmentFileMask;
        private string EmailAddress;
        private int EmailPortNumber;
        private string EmailIMAPServer;
        private string ArchiveTempPath;
        private string EmailPassword;
        /// <summary>
        /// Taken from the section's Name element; it names the processed-emails file and starts
        /// every processed-attachment key.
        /// </summary>
        private string ConfigName;
        //załączniki przepuszczone przez filtr, czekające na zapisanie pliku
        private List<Bodypart> attachmentsToSave = new List<Bodypart>();

        #region constructor
        /// <summary>
        /// Every setting is required: a missing element throws NullReferenceException, and a
        /// non-numeric EmailPortNumber makes Int32.Parse throw FormatException.
        /// </summary>
        public DownloadEmail(XDocument XML)
        {
            try
            {
                string SecName = "SourceConfig" + XML.Element("Source").Element("SourceType").Value;
                AttachmentFileMask = XML.Element("Source").Element(SecName).Element("Download" + XML.Element("Source").Element(SecName).Element("DownloadType").Value).Element("AttachmentFileMask").Value;
                DownloadPath = XML.Element("Source").Element(SecName).Element("Download" + XML.Element("Source").Element(SecName).Element("DownloadType").Value).Element("DownloadPath").Value;
                EmailAddress = XML.Element("Source").Element(SecName).Element("Download" + XML.Element("Source").Element(SecName).Element("DownloadType").Value).Element("EmailAddress").Value;
                EmailPortNumber = Int32.Parse(XML.Element("Source").Element(SecName).Element("Download" + XML.Element("Source").Element(SecName).Element("DownloadType").Value).Element("EmailPortNumber").Value);
                EmailIMAPServer = XML.Element("Source").Element(SecName).Element("Download" + XML.Element("Source").Element(SecName).Element("DownloadType").Value).Element("EmailIMAPServer").Value;
                ArchiveTempPath = XML.Element("Source").Element(SecName).Element("Download" + XML.Element("Source").Element(SecName).Element("DownloadType").Value).Element("ArchiveTempPath").Value;
                EmailPassword = XML.Element("Source").Element(SecName).Element("Download" + XML.Element("Source").Element(SecName).Element("DownloadType").Value).Element("EmailPassword").Value;
                ConfigName = XML.Element("Source").Element(SecName).Element("Name").Value;
            }
            catch
            {
                throw;
            }
        }
        #endregion


        public void DownloadFile()
        {
            log.Info("Rozpoczecie procesu pobierania zalacznikow.");
            // This is a relative name, so it resolves against the current working directory; a
            // ConfigName of "Sales" gives "ProcessedEmailsSales.txt".
            string processedEmailsFileName = "ProcessedEmails" + ConfigName + ".txt";
            if (!System.IO.Directory.Exists(DownloadPath))
            {
                System.IO.Directory.CreateDirectory(DownloadPath);
                log.Info("Utworzono katalog " + DownloadPath + ".");
            }

            if (!File.Exists(processedEmailsFileName))
            {
                // Creates an empty file so the StreamReader below can open it on the first run;
                // the using block closes the handle straight away.
                using (File.Create(processedEmailsFileName))
                {
                    log.Info("Utworzono plik " + processedEmailsFileName + ".");
                }
            }

            try
            {
                // The last argument turns on SSL, and AuthMethod.Login sends the address and
                // password as plain login credentials.
                using (ImapClient Client = new ImapClient(EmailIMAPServer, EmailPortNumber, EmailAddress, EmailPassword, AuthMethod.Login, true))
                {
                    List<String> readEmails = new List<String>();
                    IEnumerable<uint> uids;

                    // Each line is one key written by SaveProcessedEmail for an attachment saved
                    // on an earlier run.
                    using (StreamReader sr = new StreamReader(processedEmailsFileName))
                    {
                        while (!sr.EndOfStream)
                        {
                            readEmails.Add(sr.ReadLine());
                        }
                    }

                    log.Info("Polaczono z " + EmailAddress);
                    log.Info("Czytanie wiadomośći ze skrzynki e-mail...");
                    // Finds messages sent within the configured number of days; the existing
                    // comment covers the follow-up search that widens this to every UID from the
                    // oldest hit onward.
                    uids = Client.Search(SearchCondition.SentSince(DateTime.Now.AddDays(-NumberOfDaysToCheckEmails())));
                    //wszystkie wiadomości od najstarszej znalezionej (włącznie), o ile jakaś jest
                    if (uids.Any())
                        uids = Client.Search(SearchCondition.GreaterThan(uids.Min() - 1));
                    // GetMessages downloads only the parts the filter accepts, and the filter also
                    // fills attachmentsToSave, so that list is populated once this call returns.
                    IEnumerable<MailMessage> messages = Client.GetMessages(uids, AttachmentFilter(processedEmailsFileName, readEmails));
                    foreach (MailMessage message in messages)
                    {
                        log.Debug("Znaleziono wiadomosc od " + message.From.Address + ", otrzymana " + message.Date().ToString() + ".");
                        if (message.Attachments != null && message.Attachments.Any())
                        {
                            foreach (Attachment attachment in message.Attachments)
                            {
                                Wildcard wildCard = new Wildcard(AttachmentFileMask, RegexOptions.IgnoreCase);
                                if (wildCard.IsMatch(attachment.Name))
                                {
                                    // Inserts a timestamp between the base name and the extension,
                                    // so "report.xlsx" becomes "report_<timestamp>.xlsx". The "H"
                                    // pattern writes the hour without a leading zero.
                                    string DestFileName = String.Format("{0}_{1}{2}", Path.GetFileNameWithoutExtension(attachment.Name), DateTime.Now.ToString("yyyy-MM-dd_Hmmssfff"), Path.GetExtension(attachment.Name));
                                    SaveMailAttachment(attachment, this.DownloadPath, DestFileName);
                                    //załącznik zapisujemy jako przetworzony dopiero po zapisaniu pliku
                                    Bodypart part = attachmentsToSave.First(b => b.Parameters["name"] == attachment.Name);
                                    attachmentsToSave.Remove(part);
                                    SaveProcessedEmail(processedEmailsFileName, part);
                                }
                                else
                                {
                                    log.Debug("Zalacznik ma zla maske i zostal zignorowany.");
                                }
                            }
                        }
                        else
                        {
                            log.Debug("Nie znaleziono zalacznikow w " + message.Subject + " " + message.Date().ToString());
                        }
                        // Releases the attachment streams of this message before the next one is
                        // handled.
                        message.Dispose();
                    }
                    Client.Logout();
                }
                log.Info("Zakonczenie procesu pobierania zalacznikow.");
            }
            catch (Exception e)
            {
                // Wraps any failure with the mailbox address and keeps the original exception as
                // the inner exception.
                throw new Exception("Pobieranie zalacznikow z " + EmailAddress + " nie powiodlo sie: " + e.Message, e);
            }
        }

        /// <summary>
        /// The returned delegate accepts a part only if three checks pass: it is an attachment, its
        /// name matches the mask ignoring case, and its key is not in readEmails. A key looks like
        /// "Sales &lt;address&gt; report.xlsx 2048"; the same name with a different size counts as
        /// new.
        /// </summary>
        private ExaminePartDelegate AttachmentFilter(string processedEmailsFileName, List<string> readEmails)
        {
            return body =>
            {
                if (body.Disposition.Type == ContentDispositionType.Attachment)
                {
                    Wildcard wildCard = new Wildcard(AttachmentFileMask, RegexOptions.IgnoreCase);
                    if (wildCard.IsMatch(body.Parameters["name"]))
                    {
                        if (!readEmails.Contains(ConfigName + " " + EmailAddress + " " + body.Parameters["name"] + " " + body.Size.ToString()))
                        {
                            log.Info("Znaleziono zalacznik - " + body.Parameters["name"] + " - trwa pobieranie...");
                            attachmentsToSave.Add(body);
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                        return false;
                }
                return false;
            };
        }

        /// <summary>
        /// Appends one key line in the format that AttachmentFilter checks; append mode creates the
        /// file if it is missing.
        /// </summary>
        private void SaveProcessedEmail(string processedEmailsFileName, Bodypart bodypart)
        {
            using (StreamWriter sw = new StreamWriter(processedEmailsFileName, true))
            {
                sw.WriteLine(ConfigName + " " + EmailAddress + " " + bodypart.Parameters["name"] + " " + bodypart.Size.ToString());
            }
        }

        /// <summary>
        /// Reads the whole stream into one buffer sized by its Length. saveTo is joined to fileName
        /// by plain concatenation, so DownloadPath must end with a directory separator.
        /// </summary>
        private void SaveMailAttachment(Attachment attachment, string saveTo, string fileName)
        {
            byte[] fileData = new byte[attachment.ContentStream.Length];
            attachment.ContentStream.Read(fileData, 0, (int)attachment.ContentStream.Length);
            using (BinaryWriter writer = new BinaryWriter(new FileStream(saveTo + fileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None)))
            {
                writer.Write(fileData);
            }
        }

        /// <summary>
        /// Reads NumberOfDaysToCheckEmails under the root of ETLConfig.xml, which sits beside the
        /// executing assembly. A non-numeric value gives 10; a missing file or node throws, is
        /// logged as fatal, and also gives 10.
        /// </summary>
        private int NumberOfDaysToCheckEmails()
        {
            try
            {
                //ustawienie ścieżki do zmiennych czasowych w pliku ETLConfig.xml
                XmlDocument XMLConfig = new XmlDocument();
                string ConfigPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                ConfigPath = Path.Combine(ConfigPath, "ETLConfig.xml");
                XMLConfig.Load(ConfigPath);

                int NumberOfDays = 0;
                if (Int32.TryParse(XMLConfig.DocumentElement.SelectSingleNode("NumberOfDaysToCheckEmails").InnerText, out NumberOfDays))
                {
                    return NumberOfDays;
                }
                else
                {
                    //domyślna wartość, jeżeli nie można odczytać liczby dni z configu
                    return 10;
                }
            }
            catch 
            {
                log.Fatal("Nie wczytany plik konfiguracyjny, przypisana została domyślna wartość ilości dni do odczytu e-mail = 10");
                return 10;
            }
        }
    }

    /// <summary>
    /// Used for configs with no download step, so the pipeline can call DownloadFile
    /// unconditionally.
    /// </summary>
    class DownloadDefault : IDownload
    {
        public void DownloadFile() { }
    }
}
