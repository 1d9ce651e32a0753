using LanteLorLibrary.Communication;
using System;

namespace LanteLorLibrary.Command
{
    /// <summary>
    /// Asks the app to run a health check and report it to the service URI, signed when akey and ukey are given.
    /// </summary>
    public class HealthReportCommand : ICommand
    {
        public CommandType Type => CommandType.HealthReport;
        public string TransactionID { get; set; }
        public Uri ServiceUri { get; set; }
        public string AKey { get; set; }
        public string UKey { get; set; }
        public string BrowserLabel { get; set; }
        public string BrowserVersion { get; set; }
        public string BrowserProcessName { get; set; }
        public string DesktopSessionKey { get; set; }

        /// <summary>How the request reached the app (launch URI, HTTP or HTTPS).</summary>
        public CommunicationScheme CommunicationScheme { get; set; }

        /// <summary>The Origin header of the HTTP request, null for a launch URI.</summary>
        public string HttpOrigin { get; set; }

        /// <summary>The executable of the process that sent the HTTP request, null for a launch URI.</summary>
        public string BrowserFilename { get; set; }
    }
}
