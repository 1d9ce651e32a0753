using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace LanteLorLibrary.Web
{
    /// <summary>
    /// An HTTP(S) client whose answers are JSON [DataContract] objects.
    /// </summary>
    public interface IBaseHTTPClient
    {
        /// <summary>GETs the URI and reads the JSON answer as a T; throws when the answer is not a success.</summary>
        Task<T> GetJson<T>(Uri uri, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>GETs the URI and returns the body as a stream; throws when the answer is not a success.</summary>
        Task<Stream> GetStream(Uri uri, CancellationToken cancellationToken);

        /// <summary>POSTs an empty request with the Origin header; true when the answer is a success.</summary>
        Task<bool> Post(Uri uri, string origin, CancellationToken cancellationToken);

        /// <summary>POSTs the JSON text as an application/json body; true when the answer is a success.</summary>
        Task<bool> PostJson(Uri uri, string json, CancellationToken cancellationToken = default(CancellationToken));
    }
}
