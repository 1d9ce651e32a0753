using System;
using System.IO;
using System.Reflection;

namespace LanteLorLibrary.Utilities.Services
{
    /// <summary>
    /// Files, temporary folders, resources and assembly metadata.
    /// </summary>
    public interface IFileService
    {
        /// <summary>The bytes of a WPF resource of the application, named by a pack URI.</summary>
        byte[] LoadResourceFromApplication(Uri packUri);

        /// <summary>The bytes of a resource embedded in an assembly.</summary>
        byte[] LoadResourceFromAssembly(Assembly assembly, string resourceName);

        void WriteToLogFile(string text, string path);

        /// <summary>The date the assembly's file was last written, in the current culture's short date form.</summary>
        string GetAssemblyUpdatedDate(Assembly assembly);

        string GetProductVersionFromPath(string path);

        /// <summary>The path of a new folder in the temporary folder ("" when it cannot be had).</summary>
        string GetTempFolderPath(bool create);

        bool DeleteTempFolder(string path);

        Stream OpenRead(string path);
    }
}
