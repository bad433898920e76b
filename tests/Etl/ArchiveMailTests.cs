/*
 * Runs the ETL loader end to end on three inputs: an xlsb workbook, a compressed archive and an
 * email attachment fetched over IMAP. Each test builds an EtlRun working folder, writes a source
 * config with EtlRun.Config and calls Load. It then checks the loaded rows with Rows and the files
 * left in Source, Compressed and Archive. Inputs are produced by outside tools started through
 * Run: node for the workbook, 7z for one archive kind and a bash script for the mail server.
 * RepoRoot and Run are internal because the Dpa tests also use RepoRoot for repository paths.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Tests.Etl
{
    public class ArchiveMailTests
    {
        /// <summary>
        /// Headers, SQL mapping, key flags and delimited settings come from SourceTests, so the
        /// mail source uses the same delimited layout.
        /// </summary>
        private static readonly string[] Headers = SourceTests.Headers;
        private static readonly string[] SqlMap = SourceTests.SqlMap;
        private static readonly bool[] Keys = SourceTests.Keys;
        private const string DelimitedSpecific = SourceTests.DelimitedSpecific;

        internal static string RepoRoot()
        {
            // Climbs from the test binary folder one parent at a time until it reaches the folder
            // holding the solution file.
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "EnterpriseApplications.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }

        internal static void Run(string file, string arguments, string workingDirectory = null)
        {
            var info = new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = workingDirectory ?? "" };
            // NODE_PATH points node at the test tool packages, so require('xlsx') in an inline
            // script resolves without a local node_modules.
            info.Environment["NODE_PATH"] = Path.Combine(RepoRoot(), "tests", "tools", "node_modules");
            using var process = Process.Start(info);
            // Both streams are read to the end before waiting. Their combined text becomes the
            // failure message when the tool exits non-zero.
            string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            process.WaitForExit();
            Assert.True(process.ExitCode == 0, file + " " + arguments + ": " + output);
        }

        [Fact]
        public void xlsb_is_converted_to_xlsx_and_read()
        {
            using var run = new EtlRun();
            string xlsb = Path.Combine(run.Dir, "Source", "Excel1.xlsb");
            // JavaScript months count from zero, so the Date cell equals the DateTime asserted
            // below. The cells are a text id, a code with a leading zero, a date or a boolean, and
            // a fractional number.
            Run("node", "-e \"const X=require('xlsx');const wb=X.utils.book_new();X.utils.book_append_sheet(wb,X.utils.aoa_to_sheet("
                + "[['Zamowienie','Odbiorca','Uwagi','Palety'],['1001','0100200',new Date(2026,11,10),4.5],['1002','0100300',true,2]],{cellDates:true}),'Arkusz');X.writeFile(wb,process.argv[1],{bookType:'xlsb'})\" \"" + xlsb + "\"");
            string specific = "<DataColumns><Column>true</Column><Column>true</Column><Column>true</Column><Column>true</Column></DataColumns><InteropAllowed>true</InteropAllowed>";
            // Zamowienie is the only key column, and the mask Excel*.xls* covers the .xlsb file.
            run.Write("SourceConfigs/Excel.xml", EtlRun.Config("FileExcel", "Excel", "Excel", new[] { "Zamowienie", "Odbiorca", "Uwagi", "Palety" },
                new[] { "OrderID", "ShipToID", "Note", "Pal" }, new[] { true, false, false, false }, "Excel*.xls*", specific));

            run.Load();

            // komórki z typem: tekst zostaje tekstem, data, prawda/fałsz i liczba jak je wypisuje .NET
            Assert.Equal(new[] { new[] { "1001", "0100200", new DateTime(2026, 12, 10).ToString(), 4.5.ToString() }, new[] { "1002", "0100300", "True", "2" } },
                run.Rows("select Zamowienie, Odbiorca, Uwagi, Palety from Excel order by Zamowienie"));
            // The source file is consumed and archived as .xlsx, so the workbook was converted
            // before it was read.
            Assert.Empty(Directory.GetFiles(Path.Combine(run.Dir, "Source")));
            Assert.True(File.Exists(Path.Combine(run.Dir, "Archive", "Excel1.xlsx")));
        }

        [Theory]
        [InlineData("ZIP")]
        [InlineData("SEVENZ")]
        [InlineData("RAR")]
        public void archive_is_unpacked_into_the_source_folder_and_loaded(string kind)
        {
            using var run = new EtlRun();
            Directory.Delete(Path.Combine(run.Dir, "Source"));  // pierwsze uruchomienie: folderu źródła jeszcze nie ma
            string compressed = Path.Combine(run.Dir, "Compressed");
            Directory.CreateDirectory(compressed);
            string content = Path.Combine(run.Dir, "content");
            Directory.CreateDirectory(content);
            // Each archive gets two files, but the source mask hoge*.txt loads only hoge.txt.
            File.WriteAllText(Path.Combine(content, "hoge.txt"), "hogehoge");
            File.WriteAllText(Path.Combine(content, "inny.txt"), "pominiety");
            if (kind == "ZIP")
                ZipFile.CreateFromDirectory(content, Path.Combine(compressed, "paczka.zip"));
            else if (kind == "SEVENZ")
                Run("7z", "a -bd \"" + Path.Combine(compressed, "paczka.7z") + "\" hoge.txt inny.txt", content);
            else  // example.rar z unrar-promise: example\hoge.txt = "hogehoge"
                File.Copy(Path.Combine(RepoRoot(), "tests", "tools", "node_modules", "unrar-promise", "test", "contents", "example.rar"), Path.Combine(compressed, "paczka.rar"));
            // The unpack setting is the archive kind, a pipe, then an Unpack<kind> element naming
            // the folder and mask of the packed files.
            string unpack = kind + "|<Unpack" + kind + "><CompressedPath>Compressed/</CompressedPath><CompressedFileMask>paczka.*</CompressedFileMask></Unpack" + kind + ">";
            run.Write("SourceConfigs/Paczka.xml", EtlRun.Config("FileDelimited", "Paczka", "Paczka", new[] { "Tekst" }, new[] { "Text" }, new[] { true },
                "hoge*.txt", "<Separator>;</Separator><DataColumns><Column>true</Column></DataColumns>", hasHeader: false, unpack: unpack));

            run.Load();

            Assert.Equal("hogehoge", run.Rows("select Tekst from Paczka").Single()[0]);
            // After loading, the archive is gone from Compressed, and the extracted file is
            // archived under a name starting hoge_.
            Assert.Empty(Directory.GetFiles(compressed));
            Assert.Single(Directory.GetFiles(Path.Combine(run.Dir, "Archive"), "hoge_*.txt"));
        }

        [Fact]
        public void email_attachment_is_downloaded_over_IMAP_once()
        {
            using var run = new EtlRun();
            string script = Path.Combine(RepoRoot(), "tests", "imap", "dovecot.sh");
            string serverDir = Path.Combine(run.Dir, "imap");
            // Binding to port 0 lets the system pick a free port. The listener is stopped at once
            // so the mail server started next can use that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Run("bash", script + " start " + serverDir + " " + port);
            // The finally block stops the mail server even when an assertion fails.
            try
            {
                // Attachments matching Zamowienia_*.csv are downloaded into Source/, where the
                // source mask picks them up like any other file.
                string download = "EMAIL|<DownloadEMAIL><AttachmentFileMask>Zamowienia_*.csv</AttachmentFileMask><DownloadPath>Source/</DownloadPath>"
                    + "<EmailAddress>etl@test.local</EmailAddress><EmailPortNumber>" + port + "</EmailPortNumber><EmailIMAPServer>127.0.0.1</EmailIMAPServer>"
                    + "<ArchiveTempPath>Temp/</ArchiveTempPath><EmailPassword>haslo</EmailPassword></DownloadEMAIL>";
                run.Write("SourceConfigs/Mail.xml", EtlRun.Config("FileDelimited", "Mail", "Mail", Headers, SqlMap, Keys, "Zamowienia_*.csv", DelimitedSpecific,
                    reportDate: "11 8", download: download));

                // pusta skrzynka: pobieranie nic nie znajduje, a plik już leżący w źródle się wczytuje
                run.Write("Source/Zamowienia_20261209.csv", "Zamowienie;Odbiorca;Uwagi;Palety\n1000;0100200;;1\n");
                run.Load();
                Assert.Equal("1000", run.Rows("select Zamowienie from Mail").Single()[0]);

                string csv = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("Zamowienie;Odbiorca;Uwagi;Palety\n1001;0100200;;4\n1002;0100300;;2\n"));
                // A multipart message with a non-matching text attachment and the order file in
                // base64. The Date header uses invariant culture so day and month names are
                // English.
                File.WriteAllText(Path.Combine(run.Dir, "mail.eml"), "From: sap@test.local\r\nTo: etl@test.local\r\nSubject: Zamowienia\r\nDate: "
                    + DateTime.Now.ToString("ddd, dd MMM yyyy HH:mm:ss zz00", System.Globalization.CultureInfo.InvariantCulture)
                    + "\r\nMIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"XX\"\r\n\r\n--XX\r\nContent-Type: text/plain\r\n\r\nW zalaczniku.\r\n"
                    + "--XX\r\nContent-Type: text/plain; name=\"Inny_20261210.txt\"\r\nContent-Disposition: attachment; filename=\"Inny_20261210.txt\"\r\n\r\ninny\r\n"
                    + "--XX\r\nContent-Type: text/csv; name=\"Zamowienia_20261210.csv\"\r\nContent-Disposition: attachment; filename=\"Zamowienia_20261210.csv\"\r\n"
                    + "Content-Transfer-Encoding: base64\r\n\r\n" + csv + "\r\n--XX--\r\n");
                Run("bash", script + " deliver " + serverDir + " " + Path.Combine(run.Dir, "mail.eml"));
                // późniejsza wiadomość bez załącznika: pobieranie bierze też najstarszą znalezioną
                File.WriteAllText(Path.Combine(run.Dir, "mail2.eml"), "From: sap@test.local\r\nTo: etl@test.local\r\nSubject: Bez zalacznika\r\n\r\nBrak.\r\n");
                Run("bash", script + " deliver " + serverDir + " " + Path.Combine(run.Dir, "mail2.eml"));
                // Loading twice must not fetch the attachment again: the rows stay three and
                // Archive holds two files.
                run.Load();
                run.Load();

                // Each row's ReportDate is expected to match the digits in the name of the file it
                // came from.
                Assert.Equal(new[] { new[] { "1000", "20261209" }, new[] { "1001", "20261210" }, new[] { "1002", "20261210" } }, run.Rows("select Zamowienie, ReportDate from Mail order by Zamowienie"));
                Assert.Equal(2, Directory.GetFiles(Path.Combine(run.Dir, "Archive")).Length);
            }
            finally
            {
                Run("bash", script + " stop " + serverDir);
            }
        }
    }
}
