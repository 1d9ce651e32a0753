// Stand-in for the Win32 calls of kernel32/advapi32/crypt32:
// - DLL search path and process DACL: succeed and change nothing (Mono loads no DLLs by search path, and has no DACLs).
// - Authenticode signer read (CryptQueryObject): there is no code signing here; an existing file counts as signed by
//   the one local test publisher whose PKCS #7 signature the host file holds, a missing file as unsigned.
// - QueryFullProcessImageName: the executable of a process from /proc; for a Mono process, the assembly it runs.
// - GetNamedPipeClientProcessId/GetNamedPipeServerProcessId: a named pipe on Mono is a Unix domain socket, whose
//   handle is the socket's descriptor; the peer's process id is read from it with getsockopt(SO_PEERCRED).
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace LanteLorLibrary.Utilities
{
    public class Win32Wrapper : IWin32Wrapper
    {
        public bool SetDllDirectory(string pathName)
        {
            return true;
        }

        public bool SetDefaultDllDirectories(uint directoryFlags)
        {
            return true;
        }

        public bool SetCurrentProcessDacl(string sddl)
        {
            return true;
        }

        public byte[] GetEmbeddedSignature(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return null;
            }

            var signature = WindowsHost.Read().Element("authenticode")?.Element("publisherSignature")?.Value;
            return string.IsNullOrEmpty(signature) ? null : Convert.FromBase64String(signature);
        }

        public string QueryFullProcessImageName(int processId)
        {
            var proc = $"/proc/{processId}";
            var executable = ReadLink($"{proc}/exe");
            if (executable == null || !Path.GetFileName(executable).StartsWith("mono"))
            {
                return executable;
            }

            // Mono runs the first assembly named on its command line, or under mono-service the one after it.
            var arguments = File.ReadAllText($"{proc}/cmdline").Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
            var assembly = arguments.Skip(1).FirstOrDefault(a => a.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)
                && !Path.GetFileName(a).StartsWith("mono-service"));
            return assembly == null ? executable : Path.Combine(ReadLink($"{proc}/cwd") ?? "/", assembly);
        }

        public bool GetNamedPipeClientProcessId(SafePipeHandle pipe, out uint clientProcessId)
        {
            return GetPeerProcessId(pipe, out clientProcessId);
        }

        public bool GetNamedPipeServerProcessId(SafePipeHandle pipe, out uint serverProcessId)
        {
            return GetPeerProcessId(pipe, out serverProcessId);
        }

        private const int SOL_SOCKET = 1;
        private const int SO_PEERCRED = 17;

        [StructLayout(LayoutKind.Sequential)]
        private struct UnixCredentials
        {
            public int ProcessId;
            public int UserId;
            public int GroupId;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int getsockopt(IntPtr socket, int level, int optionName, out UnixCredentials optionValue,
            ref int optionLength);

        private static bool GetPeerProcessId(SafePipeHandle pipe, out uint processId)
        {
            UnixCredentials credentials;
            var length = Marshal.SizeOf(typeof(UnixCredentials));
            var succeeded = getsockopt(pipe.DangerousGetHandle(), SOL_SOCKET, SO_PEERCRED, out credentials, ref length) == 0;
            processId = succeeded ? (uint)credentials.ProcessId : 0;
            return processId != 0;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern long readlink(string path, byte[] buffer, ulong size);

        internal static string ReadLink(string path)
        {
            var buffer = new byte[4096];
            var length = readlink(path, buffer, (ulong)buffer.Length);
            return length < 0 ? null : Encoding.UTF8.GetString(buffer, 0, (int)length);
        }
    }
}
