// Zastępstwo (stand-in) biblioteki SevenZipSharp: tylko elementy wołane przez ETL-Lib (UnpackSEVENZ),
// rozpakowywanie archiwów 7z wykonuje SharpCompress.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using SharpCompress.Archives;
using SharpCompress.Archives.SevenZip;
using SharpCompress.Readers;

namespace SevenZip
{
    public static class SevenZipCompressor
    {
        // SharpCompress nie potrzebuje biblioteki 7za.dll - ścieżka jest tylko zapamiętywana.
        public static string LibraryPath { get; private set; }

        public static void SetLibraryPath(string libraryPath)
        {
            LibraryPath = libraryPath;
        }
    }

    public sealed class SevenZipExtractor : IDisposable
    {
        private readonly IArchive archive;

        public SevenZipExtractor(string archiveFullName, string password)
        {
            var options = new ReaderOptions { Password = string.IsNullOrEmpty(password) ? null : password };
            archive = SevenZipArchive.OpenArchive(archiveFullName, options);
            ArchiveFileNames = new ReadOnlyCollection<string>(archive.Entries.Where(e => !e.IsDirectory).Select(e => e.Key).ToList());
        }

        public ReadOnlyCollection<string> ArchiveFileNames { get; }

        public void ExtractFile(string fileName, Stream stream)
        {
            var entry = archive.Entries.FirstOrDefault(e => e.Key == fileName)
                ?? throw new ArgumentException("Brak pliku " + fileName + " w archiwum.");
            entry.WriteTo(stream);
        }

        public void Dispose()
        {
            archive.Dispose();
        }
    }
}
