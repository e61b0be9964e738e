// Replacement for the BGC library's Zip helpers, on System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;
using UnityEngine;

namespace BGC.IO.Compression
{
    public static class Zip
    {
        /// <summary>Extracts a zip archive held in memory into outputPath; false on failure.</summary>
        public static bool DecompressMemory(byte[] data, string outputPath)
        {
            try
            {
                using (ZipArchive archive = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
                {
                    archive.ExtractToDirectory(outputPath, true);
                }
                return true;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                return false;
            }
        }

        /// <summary>Extracts the zip file at archivePath into outputPath; false on failure.</summary>
        public static bool DecompressFile(string archivePath, string outputPath)
        {
            try
            {
                ZipFile.ExtractToDirectory(archivePath, outputPath, true);
                return true;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                return false;
            }
        }
    }
}
