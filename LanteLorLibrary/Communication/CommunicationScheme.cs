using System;

namespace LanteLorLibrary.Communication
{
    /// <summary>
    /// How a command reached the app: as a launch URI, or as a request to the local HTTP or HTTPS server.
    /// </summary>
    public sealed class CommunicationScheme
    {
        public static readonly CommunicationScheme LaunchUri = new CommunicationScheme("uri");
        public static readonly CommunicationScheme Http = new CommunicationScheme(Uri.UriSchemeHttp);
        public static readonly CommunicationScheme Https = new CommunicationScheme(Uri.UriSchemeHttps);

        private CommunicationScheme(string name)
        {
            this.Name = name;
        }

        public string Name { get; }

        public static CommunicationScheme FromUri(Uri uri)
        {
            if (uri.Scheme == Uri.UriSchemeHttps)
            {
                return Https;
            }
            return uri.Scheme == Uri.UriSchemeHttp ? Http : LaunchUri;
        }

        public override string ToString() => this.Name;
    }
}
