// Stands in for: the Windows TCP table owner lookup (IP Helper GetExtendedTcpTable, TCP_TABLE_OWNER_PID_ALL),
// which names the process owning a local TCP socket. This machine answers the same question from /proc:
// the socket's inode from /proc/net/tcp and /proc/net/tcp6, its owner from the /proc/<pid>/fd links to that socket.
using Common.Logging;
using LanteLorLibrary.Utilities;
using System;
using System.IO;
using System.Linq;
using System.Net;

namespace LanteLorLibrary.Utilities.Services
{
    public class ConnectionService : IConnectionService
    {
        private static readonly ILog logger = LogManager.GetLogger<ConnectionService>();

        /// <param name="marshalWrapper">optional; on Windows it reads the TCP table that the IP Helper call returns,
        /// which this stand-in does not need</param>
        public ConnectionService(IMarshalWrapper marshalWrapper)
        {
        }

        public int? GetOwningProcessId(IPEndPoint localEndPoint, IPEndPoint remoteEndPoint)
        {
            var inode = new[] { "/proc/net/tcp", "/proc/net/tcp6" }
                .Where(File.Exists)
                .SelectMany(table => File.ReadAllLines(table).Skip(1))
                .Select(line => line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(row => Normalize(ParseEndPoint(row[1])).Equals(Normalize(localEndPoint))
                    && Normalize(ParseEndPoint(row[2])).Equals(Normalize(remoteEndPoint)))
                .Select(row => row[9])
                .FirstOrDefault(socketInode => socketInode != "0");
            if (inode == null)
            {
                logger.Debug($"no TCP socket {localEndPoint} -> {remoteEndPoint}");
                return null;
            }

            var socketLink = $"socket:[{inode}]";
            // Processes whose fd directory cannot be read are passed over, so a socket owned by
            // another user's process gives null, while the Windows TCP table gives an owning
            // process id for every row.
            foreach (var processDirectory in Directory.GetDirectories("/proc"))
            {
                if (int.TryParse(Path.GetFileName(processDirectory), out var processId) && OwnsSocket(processDirectory, socketLink))
                {
                    return processId;
                }
            }
            return null;
        }

        private static bool OwnsSocket(string processDirectory, string socketLink)
        {
            try
            {
                return Directory.GetFiles(Path.Combine(processDirectory, "fd")).Any(fd => Win32Wrapper.ReadLink(fd) == socketLink);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false; // another user's process, or one that has ended
            }
        }

        /// <summary>Parses "0100007F:1F90": the address as 32-bit words in host byte order, then the port, in hex.</summary>
        private static IPEndPoint ParseEndPoint(string field)
        {
            var parts = field.Split(':');
            var address = new byte[parts[0].Length / 2];
            for (var word = 0; word < address.Length / 4; word++)
            {
                var bytes = BitConverter.GetBytes(Convert.ToUInt32(parts[0].Substring(word * 8, 8), 16));
                Array.Copy(bytes, 0, address, word * 4, 4);
            }
            return new IPEndPoint(new IPAddress(address), Convert.ToInt32(parts[1], 16));
        }

        private static IPEndPoint Normalize(IPEndPoint endPoint)
        {
            var address = endPoint.Address;
            if (address.Equals(IPAddress.IPv6Any))
            {
                address = IPAddress.Any;
            }
            return new IPEndPoint(address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address, endPoint.Port);
        }
    }
}
