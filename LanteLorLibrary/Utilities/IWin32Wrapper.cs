using Microsoft.Win32.SafeHandles;

namespace LanteLorLibrary.Utilities
{
    /// <summary>
    /// The Win32 calls of the library, behind an interface so they can be replaced.
    /// </summary>
    public interface IWin32Wrapper
    {
        /// <summary>SetDllDirectory: an empty path removes the current directory from the DLL search path.</summary>
        bool SetDllDirectory(string pathName);

        /// <summary>SetDefaultDllDirectories with LOAD_LIBRARY_SEARCH_* flags.</summary>
        bool SetDefaultDllDirectories(uint directoryFlags);

        /// <summary>Replaces the DACL of the current process with the one given in SDDL form.</summary>
        bool SetCurrentProcessDacl(string sddl);

        /// <summary>CryptQueryObject: the PKCS #7 signed data embedded in a file's Authenticode signature, or null.</summary>
        byte[] GetEmbeddedSignature(string filePath);

        /// <summary>OpenProcess and QueryFullProcessImageName: the full path of a process's executable, or null.</summary>
        string QueryFullProcessImageName(int processId);

        /// <summary>GetNamedPipeClientProcessId: the process id of the client at the other end of a server pipe.</summary>
        bool GetNamedPipeClientProcessId(SafePipeHandle pipe, out uint clientProcessId);

        /// <summary>GetNamedPipeServerProcessId: the process id of the server at the other end of a client pipe.</summary>
        bool GetNamedPipeServerProcessId(SafePipeHandle pipe, out uint serverProcessId);
    }
}
