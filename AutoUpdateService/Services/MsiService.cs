using LanteLorLibrary.Enums;
using LanteLorLibrary.Utilities;
using LanteLorLibrary.Utilities.Services;
using LanteLorLibrary.Utilities.Services.Certificates;
using Common.Logging;
using System;
using System.IO;
using System.Linq;
using System.ServiceProcess;

namespace AutoUpdateService.Services
{
    public class MsiService : IMsiService
    {
        private static readonly ILog logger = LogManager.GetLogger<MsiService>();

        /// <summary>
        /// Must match the /Lv+ path in UpdaterService.InstallUpdate, which repeats this path as its
        /// own literal.
        /// </summary>
        private const string MsiExecLoggingFilename = "C:\\ProgramData\\LanteLor\\Logs\\LanteLorUpdaterMsiExec.log";

        private readonly IAuthenticodeCertificateService AuthenticodeCertService;
        private readonly IServiceController ServiceController;
        private readonly IMutex MutexAdapter;
        private readonly IFilesystemService FilesystemService;

        public MsiService(IAuthenticodeCertificateService authenticodeCertService,
            IServiceController serviceController,
            IMutex mutexAdapter,
            IFilesystemService filesystemService)
        {
            AuthenticodeCertService = authenticodeCertService;
            ServiceController = serviceController;
            MutexAdapter = mutexAdapter;
            FilesystemService = filesystemService;
        }

        /// <summary>
        /// Only the two listed results reject the file. Every other result counts as signed.
        /// </summary>
        public bool IsSigned(string msiFilePath)
        {
            var result = AuthenticodeCertService.CheckSignatureMatchesCurrentApp(msiFilePath);

            switch (result)
            {
                case AuthenticodeCertCheckResult.UpdaterUnsignedOrInvalid:
                    logger.Error($"The Device Health Updater is not signed by Contoso");
                    return false;

                case AuthenticodeCertCheckResult.Fail:
                    logger.Error($"The incoming update msi {msiFilePath} is not signed by Contoso, or the file's authenticode cert doesn't match the updater's");
                    return false;

                default:
                    return true;
            }
        }

        /// <summary>
        /// False when no service named msiserver exists, or when it is in any state other than
        /// Running, e.g. Stopped or StartPending.
        /// </summary>
        public bool IsInstallerServiceRunning()
        {
            var runningServices = ServiceController.GetServices();

            var msiServer = runningServices.FirstOrDefault(s => s.ServiceName == "msiserver");

            if (msiServer != null)
            {
                return msiServer.Status == ServiceControllerStatus.Running;
            }

            return false;
        }

        /// <summary>
        /// Check to see if the Global\_MSIExecute mutex is available. If the mutex can be grabbed
        /// and released, then this method will return true. If the mutex can't be locked for any
        /// reason, this method will return false. If the mutex is available, then no other msiexec
        /// process should be running.
        ///
        /// https://learn.microsoft.com/en-us/windows/win32/msi/-msiexecute-mutex
        /// </summary>
        /// <returns>True if we can grab the mutex</returns>
        public bool IsGlobalMutexAvailable()
        {
            IMutex mutex = null;
            var grabbedMutex = false;

            try
            {
                mutex = MutexAdapter.OpenExisting("Global\\_MSIExecute");
                // Waits at most one second. The mutex is released again in finally only if it was
                // acquired.
                grabbedMutex = mutex.WaitOne(TimeSpan.FromSeconds(1));
            }
            catch
            {
                // Any exception counts as available, including OpenExisting failing because no
                // installation has created the mutex.
                grabbedMutex = true;
            }
            finally
            {
                if (mutex != null)
                {
                    if (grabbedMutex)
                    {
                        mutex.ReleaseMutex();
                    }
                }
            }
            return grabbedMutex;
        }

        /// <summary>
        /// Check the size of the msiexec log file. If it's too large, attempt to rotate it. This method makes no
        /// assumptions about the contents of the log file, and is tolerant of spaces in the path.
        /// </summary>
        public void RotateMsiExecLogfile()
        {
            try
            {
                // Threshold is 1,000,000 bytes. When the log doesn't exist yet, the
                // FileNotFoundException is swallowed below.
                if (FilesystemService.GetSize(MsiExecLoggingFilename) > 1000000)
                {
                    logger.Debug("msiexec log exceeded threshold. Rotating log file");

                    string path = Path.GetDirectoryName(MsiExecLoggingFilename);
                    string fileNameNoSubExt = Path.GetFileNameWithoutExtension(MsiExecLoggingFilename);

                    // we would like logfilename.0.log overwritten with logfilename.1.log, etc

                    string pathWithoutExt = Path.Combine(path, fileNameNoSubExt);

                    // From 7 to 0, so we don't overwrite files we need
                    foreach (var i in Enumerable.Range(0, 8).Reverse())
                    {
                        // i runs 7 down to 0, so .7.log goes to .8.log first, then .6 to .7, and
                        // so on. At most nine rotated files, .0 through .8, are kept, and .8 is
                        // overwritten each time.
                        var prev = $"{pathWithoutExt}.{i}.log";
                        var next = $"{pathWithoutExt}.{i + 1}.log";

                        if (FilesystemService.FileExists(prev))
                        {
                            FilesystemService.CopyFile(prev, next, true);
                        }
                    }

                    // Copy before truncate; in the other order the current contents would be lost.
                    // Truncating instead of moving keeps the path msiexec appends to.
                    FilesystemService.CopyFile(MsiExecLoggingFilename, $"{pathWithoutExt}.0.log", true);

                    FilesystemService.TruncateFile(MsiExecLoggingFilename);
                }
            }
            // most of the time it's fine for us to swallow exceptions related to rotating this log
            catch (FileNotFoundException) { }
            catch (Exception ex)
            {
                logger.Error("Got error while rotating log file", ex);
            }
        }
    }
}
