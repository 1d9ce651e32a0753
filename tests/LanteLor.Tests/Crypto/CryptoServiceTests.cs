/*
 * Runs the crypto service in process on its named pipe and talks to it through the RPC client,
 * checking registration, key lookup, signing, cleanup, restart and the pipe's signer check.
 * CryptoServiceFixture is shared by every test of the class, so its registered akey, computer key
 * and user key are shared state. A test that stops the server must start it again in finally,
 * because later tests expect the pipe to answer. Keys persist in a temporary folder, which is how
 * the restart test sees them read back. Signatures are checked with the returned public keys as
 * RSA SHA-256 with PKCS#1 padding over the exact payload bytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LanteLorLibrary.Communication.NamedPipes;
using LanteLorLibrary.Communication.Rpc;
using LanteLorLibrary.Utilities;
using LanteLorLibrary.Utilities.Services;
using LanteLorLibrary.Utilities.Services.Certificates;
using Xunit;

namespace LanteLor.Tests.Crypto
{
    /// <summary>
    /// The crypto service joined as ServiceMain.OnStart joins it (keys in a temporary folder), called as the app's
    /// Program.cs builds its RpcClientService. One akey is registered once for all tests of the class.
    /// </summary>
    public sealed class CryptoServiceFixture : IDisposable
    {
        public const string Akey = "account-1";
        public const string Ukey = "user-1";
        /// <summary>
        /// A GUID in the name keeps each fixture's keys apart from earlier runs; Dispose deletes
        /// the folder with everything in it.
        /// </summary>
        public readonly string KeysFolder = Path.Combine(Path.GetTempPath(), "lantelor-keys-" + Guid.NewGuid());
        private readonly IWin32Wrapper win32Wrapper = new Win32Wrapper();
        private CancellationTokenSource cts;
        private CryptoService.CryptoService cryptoService;

        public CryptoServiceFixture()
        {
            Client = new RpcClientService(new RpcConnectionFactory(NewNamedPipeService(), new SerializeService()));
            // Start must come first, because Register needs the server on the pipe; .Result blocks
            // the constructor until the registration answers.
            Start();
            (ComputerKey, UserKey) = Client.Register(Akey, Ukey, "", true).Result;
        }

        public IRpcClientService Client { get; }
        public string ComputerKey { get; }
        public string UserKey { get; }

        /// <summary>
        /// Each call builds its own AuthenticodeCertificateService; the verifier given here decides
        /// how this side sees signatures, and when none is given a real FileSignatureVerifier is
        /// used.
        /// </summary>
        public NamedPipeService NewNamedPipeService(IFileSignatureVerifier fileSignatureVerifier = null)
        {
            var authenticodeCertificateService = new AuthenticodeCertificateService(win32Wrapper, new MarshalWrapper(),
                new SignedCmsService(), fileSignatureVerifier ?? new FileSignatureVerifier());
            return new NamedPipeService(new NamedPipeConnectionFactory(), win32Wrapper, authenticodeCertificateService,
                new ProcessService(null, null));
        }

        /// <param name="fileSignatureVerifier">optional; how the server sees signatures</param>
        public void Start(IFileSignatureVerifier fileSignatureVerifier = null)
        {
            // Each start gets a new token source, so a stopped service can be started again.
            cts = new CancellationTokenSource();
            var rpcConnectionFactory = new RpcConnectionFactory(NewNamedPipeService(fileSignatureVerifier), new SerializeService());
            // Every start uses the same KeysFolder, so a restarted service finds the keys that
            // earlier registrations wrote.
            var keystoreService = new KeyStorageService(KeysFolder, new FilesystemService());
            var registrationService = new RegistrationService(new TpmConnector(), new TpmService(), keystoreService);
            cryptoService = new CryptoService.CryptoService(rpcConnectionFactory, cts, registrationService);
            cryptoService.Start();
        }

        public void Stop()
        {
            cryptoService.Stop();
        }

        public void Dispose()
        {
            Stop();
            Directory.Delete(KeysFolder, true);
        }
    }

    public class CryptoServiceTests : IClassFixture<CryptoServiceFixture>
    {
        private static readonly byte[] Payload = Encoding.UTF8.GetBytes("{\"device\":\"one\"}");
        private readonly CryptoServiceFixture service;

        public CryptoServiceTests(CryptoServiceFixture service)
        {
            this.service = service;
        }

        private static bool Verifies(string publicKey, byte[] data, string signature)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                // The returned public keys are base64 CSP blobs; anything else fails here instead
                // of verifying.
                rsa.ImportCspBlob(Convert.FromBase64String(publicKey));
                return rsa.VerifyData(data, Convert.FromBase64String(signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
        }

        private bool PipeAnswers()
        {
            using (var client = new NamedPipeConnectionFactory().CreateClientStream(RpcConnectionFactory.PipeName))
            {
                try
                {
                    // Waits up to 300 ms; only a timeout counts as no server, and other exceptions
                    // propagate to the test.
                    client.Connect(300);
                    return true;
                }
                catch (TimeoutException)
                {
                    return false;
                }
            }
        }

        [Fact]
        public async Task StopAndRestart_ServePipeOnlyWhileRunningAndReadKeysBackFromFolder()
        {
            Assert.True(PipeAnswers());
            service.Stop();
            try
            {
                Assert.False(PipeAnswers());
            }
            finally
            {
                service.Start();
            }
            // After the restart, the computer key still matches and a signature checks against the
            // user key from the first registration, so both keys were read back from the folder.
            Assert.Equal(service.ComputerKey, await service.Client.GetComputerKey(CryptoServiceFixture.Akey));
            var signatures = await service.Client.SignPayload(CryptoServiceFixture.Akey, CryptoServiceFixture.Ukey, Payload);
            Assert.True(Verifies(service.UserKey, Payload, signatures.UserSignature));
        }

        [Fact]
        public async Task Register_AnotherUkeyKeepsComputerKeyAndStoresBlobs()
        {
            // Counting beforehand keeps the test independent of what other tests have already
            // registered; a new ukey must add exactly one file.
            var filesBefore = Directory.GetFiles(service.KeysFolder).Length;

            var (computerKey, userKey) = await service.Client.Register(CryptoServiceFixture.Akey, "user-2", "", false);

            Assert.Equal(service.ComputerKey, computerKey);
            Assert.NotEqual(service.UserKey, userKey);
            Assert.Equal(filesBefore + 1, Directory.GetFiles(service.KeysFolder).Length);
        }

        [Fact]
        public async Task GetComputerKey_ReturnsRegisteredKeyAndErrorsForUnknownAkey()
        {
            Assert.Equal(service.ComputerKey, await service.Client.GetComputerKey(CryptoServiceFixture.Akey));

            // The client surfaces an akey that was never registered as InvalidOperationException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => service.Client.GetComputerKey("never-registered"));
        }

        [Fact]
        public async Task SignPayload_SignaturesVerifyForThoseBytesOnly()
        {
            var signatures = await service.Client.SignPayload(CryptoServiceFixture.Akey, CryptoServiceFixture.Ukey, Payload);

            Assert.True(Verifies(service.ComputerKey, Payload, signatures.ComputerSignature));
            Assert.True(Verifies(service.UserKey, Payload, signatures.UserSignature));
            var otherBytes = Encoding.UTF8.GetBytes("{\"device\":\"two\"}");
            // A signature made over Payload must fail on other bytes with either key.
            Assert.False(Verifies(service.ComputerKey, otherBytes, signatures.ComputerSignature));
            Assert.False(Verifies(service.UserKey, otherBytes, signatures.UserSignature));
        }

        [Fact]
        public async Task CleanupRegistrationData_RemovesUserKeySoSigningFails()
        {
            // A ukey of its own, so removing it leaves the fixture's user-1 untouched for the
            // other tests.
            const string ukey = "user-3";
            await service.Client.Register(CryptoServiceFixture.Akey, ukey, "", false);

            Assert.True(await service.Client.CleanupRegistrationData(CryptoServiceFixture.Akey, ukey));

            await Assert.ThrowsAsync<InvalidOperationException>(() => service.Client.SignPayload(CryptoServiceFixture.Akey, ukey, Payload));
            // A second cleanup finds nothing left and returns false, while the akey's computer key
            // stays registered.
            Assert.False(await service.Client.CleanupRegistrationData(CryptoServiceFixture.Akey, ukey));
            Assert.Equal(service.ComputerKey, await service.Client.GetComputerKey(CryptoServiceFixture.Akey));
        }

        private class FirstCheckFails : IFileSignatureVerifier
        {
            private int calls;

            public bool IsSignatureValid(string filePath)
            {
                // False on the first call only, so the server refuses its first connection and
                // accepts later ones.
                return ++calls > 1;
            }
        }

        [Fact]
        public async Task ServerWhoseOwnSignerCheckFails_RefusesTheCallAndGoesOn()
        {
            service.Stop();
            service.Start(new FirstCheckFails());
            try
            {
                // The refused call reaches the client as an IOException or a subclass of it; the
                // next call passes because the check now succeeds, showing that the server goes on
                // serving.
                await Assert.ThrowsAnyAsync<IOException>(() => service.Client.GetComputerKey(CryptoServiceFixture.Akey));
                Assert.Equal(service.ComputerKey, await service.Client.GetComputerKey(CryptoServiceFixture.Akey));
            }
            finally
            {
                // Restart with the default verifier, so later tests see an ordinary server.
                service.Stop();
                service.Start();
            }
        }

        [Fact]
        public async Task MalformedRequest_GetsErrorAnswerAndServerGoesOn()
        {
            // A raw pipe connection with a 5000 ms timeout bypasses the RPC client; requests and
            // answers are one line each, so the answer is read with ReadLineAsync.
            using (var pipe = await service.NewNamedPipeService().ConnectToServer(RpcConnectionFactory.PipeName, 5000))
            using (var reader = new StreamReader(pipe))
            {
                var bytes = Encoding.UTF8.GetBytes("this is not json\n");
                await pipe.WriteAsync(bytes, 0, bytes.Length);
                Assert.Contains("\"error\":\"", await reader.ReadLineAsync());
            }

            // The server must still answer normal calls after the malformed line.
            Assert.Equal(service.ComputerKey, await service.Client.GetComputerKey(CryptoServiceFixture.Akey));
        }
    }
}
