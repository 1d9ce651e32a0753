// Stand-in for the Win32 calls of kernel32/advapi32/crypt32 (DESIGN §4):
// - DLL search path and process DACL: succeed and change nothing (Mono loads no DLLs by search path, and has no DACLs).
// - Authenticode signer read (CryptQueryObject): there is no code signing here; an existing file counts as signed by
//   the one local test publisher whose PKCS #7 signature the host file holds, a missing file as unsigned.
// - QueryFullProcessImageName: the executable of a process from /proc; for a Mono process, the assembly it runs.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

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

        [DllImport("libc", SetLastError = true)]
        private static extern long readlink(string path, byte[] buffer, ulong size);

        private static string ReadLink(string path)
        {
            var buffer = new byte[4096];
            var length = readlink(path, buffer, (ulong)buffer.Length);
            return length < 0 ? null : Encoding.UTF8.GetString(buffer, 0, (int)length);
        }
    }
}
