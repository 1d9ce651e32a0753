/*
 * Wraps file, temporary folder, resource and assembly metadata operations. The two resource
 * loaders open a stream and share ReadToEnd to copy it fully into a byte array, disposing the
 * stream afterwards.
 */
using Common.Logging;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;

namespace LanteLorLibrary.Utilities.Services
{
    public class FileService : IFileService
    {
        private static readonly ILog logger = LogManager.GetLogger<FileService>();

        public byte[] LoadResourceFromApplication(Uri packUri)
        {
            using (var stream = Application.GetResourceStream(packUri).Stream)
            {
                return ReadToEnd(stream);
            }
        }

        public byte[] LoadResourceFromAssembly(Assembly assembly, string resourceName)
        {
            using (var stream = assembly.GetManifestResourceStream(resourceName))
            {
                return ReadToEnd(stream);
            }
        }

        public void WriteToLogFile(string text, string path)
        {
            // Appends the text followed by a line break, creating the file if it does not exist.
            File.AppendAllText(path, text + Environment.NewLine);
        }

        public string GetAssemblyUpdatedDate(Assembly assembly)
        {
            // Uses the local last-write time of the assembly's file, formatted by the current
            // culture.
            return File.GetLastWriteTime(assembly.Location).ToShortDateString();
        }

        public string GetProductVersionFromPath(string path)
        {
            return FileVersionInfo.GetVersionInfo(path).ProductVersion;
        }

        public string GetTempFolderPath(bool create)
        {
            try
            {
                // The folder name is random; without create only the path is returned and nothing
                // is made on disk.
                var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                if (create)
                {
                    Directory.CreateDirectory(path);
                }
                return path;
            }
            catch (Exception e)
            {
                logger.Error("Unable to make a temporary folder", e);
                // Callers receive an empty string rather than an exception when the folder cannot
                // be made.
                return "";
            }
        }

        public bool DeleteTempFolder(string path)
        {
            try
            {
                // Deletes recursively, including any files inside, and any failure is logged and
                // reported as false.
                Directory.Delete(path, true);
                return true;
            }
            catch (Exception e)
            {
                logger.Error($"Unable to delete the temporary folder {path}", e);
                return false;
            }
        }

        public Stream OpenRead(string path)
        {
            return File.OpenRead(path);
        }

        private static byte[] ReadToEnd(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                // Copies from the stream's current position to its end.
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
