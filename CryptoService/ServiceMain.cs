/*
 * Hosts the crypto service as a Windows service. OnStart builds the whole object graph by hand and
 * then starts it: Win32 and signature-checking helpers, then named pipe and RPC connection layers,
 * then a TPM-based registration service with an on-disk key store. OnStop stops it.
 * StartAndWaitForInput lets a console run drive the same two callbacks without the service control
 * manager.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using Common.Logging;
using LanteLorLibrary.Communication.NamedPipes;
using LanteLorLibrary.Communication.Rpc;
using LanteLorLibrary.Utilities;
using LanteLorLibrary.Utilities.Services;
using LanteLorLibrary.Utilities.Services.Certificates;

namespace CryptoService
{
    internal class ServiceMain : ServiceBase
    {
        private static readonly ILog logger = LogManager.GetLogger<ServiceMain>();
        private CancellationTokenSource cts;
        private CryptoService cryptoService;

        public ServiceMain()
        {
            ServiceName = "DuoCryptoService";
        }

        internal void StartAndWaitForInput(string[] args)
        {
            OnStart(args);
            // Blocks until a line is read from standard input; ReadLine also returns at end of
            // input, which likewise ends the run.
            Console.ReadLine();
            OnStop();
        }

        protected override void OnStart(string[] args)
        {
            logger.Info("Starting CryptoService...");

            // A new token source on each start, handed to the RPC server through CryptoService.
            cts = new CancellationTokenSource();

            var win32Wrapper = new Win32Wrapper();
            var marshalWrapper = new MarshalWrapper();
            var signedCmsService = new SignedCmsService();
            var fileSignatureVerifier = new FileSignatureVerifier();
            var authenticodeCertificateService = new AuthenticodeCertificateService(win32Wrapper, marshalWrapper,
                signedCmsService, fileSignatureVerifier);
            var processService = new ProcessService(null, null);
            var namedPipeService = new NamedPipeService(new NamedPipeConnectionFactory(), win32Wrapper,
                authenticodeCertificateService, processService);
            var serializeService = new SerializeService();
            var rpcConnectionFactory = new RpcConnectionFactory(namedPipeService, serializeService);
            // Keys are stored in a two-level subfolder of the machine-wide common application data
            // folder rather than a per-user location.
            var keystoreService = new KeyStorageService(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Duo", "Keys"), new FilesystemService());
            var registrationService = new RegistrationService(new TpmConnector(), new TpmService(), keystoreService);

            cryptoService = new CryptoService(rpcConnectionFactory, cts, registrationService);
            cryptoService.Start();

            logger.Info("CryptoService started");
        }

        protected override void OnStop()
        {
            logger.Info("Stopping CryptoService...");
            // cryptoService is only assigned in OnStart, so this needs OnStart to have run first.
            cryptoService.Stop();
            logger.Info("CryptoService stopped");
        }
    }
}
