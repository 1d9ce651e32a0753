using System.Linq;

namespace LanteLorLibrary.Configuration
{
    /// <summary>
    /// Fixed configuration: the local listener ports of the app and the constants of the auto updater.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Ports of 127.0.0.1 on which the app's command server listens for plain HTTP (browsers and the updater).
        /// </summary>
        public static readonly int[] HttpListenerPortRange = Enumerable.Range(53100, 5).ToArray();

        /// <summary>
        /// Ports of 127.0.0.1 on which the app's command server listens for HTTPS.
        /// </summary>
        public static readonly int[] HttpsListenerPortRange = Enumerable.Range(53105, 5).ToArray();

        public static class ValnovanConnect
        {
            /// <summary>
            /// Ports of 127.0.0.1 on which the local Valnovan Connect service listens.
            /// </summary>
            public static readonly int[] HttpListenerPortRange = Enumerable.Range(53120, 5).ToArray();
        }

        public static class AutoUpdater
        {
            public const string UriLocalhost = "http://127.0.0.1";

            /// <summary>
            /// The Origin header the updater service sends with its requests to the app.
            /// </summary>
            public const string AppUpdaterOrigin = "lantelor-updater://localhost";

            /// <summary>
            /// The ECDSA P-256 public key (PEM body) that signs the update packages listed in the appcast.
            /// </summary>
            public const string DsaPublicKey = "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAE2JnlgrrmwHPoKmOxZ2dNzZRpVMznZVSAVGihK8wtmCYsNv6JAANGhmZN1RnQ4B40WAZqItIcj4HPTkBRE9FkVQ==";
        }
    }
}
