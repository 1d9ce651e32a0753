/*
 * Offers the registration operations as asynchronous calls. Each public method builds an
 * RpcRequest named after itself, sends it over a newly opened connection and maps fields of the
 * response back into its return shape. A response with a non-empty Error becomes an
 * InvalidOperationException, so callers only get results from successful calls. The payload to
 * sign travels as base64 text.
 */
using System;
using System.Threading.Tasks;
using LanteLorLibrary.Communication.Rpc;

namespace LanteLorLibrary.Utilities.Services
{
    /// <summary>
    /// Calls the crypto service over its named pipe, one connection per call.
    /// </summary>
    public class RpcClientService : IRpcClientService
    {
        private readonly IRpcConnectionFactory connectionFactory;

        public RpcClientService(IRpcConnectionFactory connectionFactory)
        {
            this.connectionFactory = connectionFactory;
        }

        public async Task<(string, string)> Register(string akey, string ukey, string compkey, bool isComputerPublicKeyMissing)
        {
            // Method is set with nameof, so renaming this method changes the string the service
            // receives.
            var response = await Call(new RpcRequest
            {
                Method = nameof(Register),
                Akey = akey,
                Ukey = ukey,
                Compkey = compkey,
                IsComputerPublicKeyMissing = isComputerPublicKeyMissing
            }).ConfigureAwait(false);
            // The tuple order is the computer public key first, then the user public key.
            return (response.ComputerPublicKey, response.UserPublicKey);
        }

        public async Task<string> GetComputerKey(string akey)
        {
            var response = await Call(new RpcRequest { Method = nameof(GetComputerKey), Akey = akey }).ConfigureAwait(false);
            return response.ComputerPublicKey;
        }

        public async Task<PayloadSignatures> SignPayload(string akey, string ukey, byte[] payload)
        {
            var response = await Call(new RpcRequest
            {
                Method = nameof(SignPayload),
                Akey = akey,
                Ukey = ukey,
                Payload = Convert.ToBase64String(payload)
            }).ConfigureAwait(false);
            return response.Signatures;
        }

        public async Task<bool> CleanupRegistrationData(string akey, string ukey)
        {
            var response = await Call(new RpcRequest { Method = nameof(CleanupRegistrationData), Akey = akey, Ukey = ukey })
                .ConfigureAwait(false);
            return response.Result;
        }

        private async Task<RpcResponse> Call(RpcRequest request)
        {
            // The connection is disposed after one send and one receive, whether the call succeeds
            // or throws. No connection is reused between calls.
            using (var connection = await connectionFactory.OpenConnection().ConfigureAwait(false))
            {
                await connection.Send(request).ConfigureAwait(false);
                var response = await connection.Receive<RpcResponse>().ConfigureAwait(false);
                // An empty Error string counts as no error, the same as null.
                if (!string.IsNullOrEmpty(response.Error))
                {
                    throw new InvalidOperationException($"The crypto service refused {request.Method}: {response.Error}");
                }
                return response;
            }
        }
    }
}
