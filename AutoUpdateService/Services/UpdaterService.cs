/*
 * Runs one update pass. It reads the appcast and compares OS and app versions, then downloads the
 * package into a new temp folder and checks both its ECDSA signature and its installer signature.
 * It then waits for Windows Installer to be free, closes the running app if it is up, and runs
 * msiexec silently. Errors inside the pass are caught, logged and returned as false, and a temp
 * folder that was created is removed in the finally block.
 */
using AutoUpdateService.Appcast;
using Common.Logging;
using LanteLorLibrary.Utilities;
using LanteLorLibrary.Utilities.Services;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace AutoUpdateService.Services
{
    public class UpdaterService : IUpdaterService
    {
        private static ILog logger = LogManager.GetLogger<UpdaterService>();

        private readonly IUpdaterDownloadService DownloadService;
        private readonly IFileService FileService;
        private readonly IDsaSignatureService SignatureService;
        private readonly ISystemService SystemService;
        private readonly IRegistryService RegistryService;
        private readonly IProcessService ProcessService;
        private readonly IAppCommunicationService AppCommunicationService;
        private readonly IMsiService MsiService;
        private readonly IThread ThreadAdapter;

        public UpdaterService(
            IUpdaterDownloadService downloadService,
            IFileService fileService,
            ISystemService systemService,
            IRegistryService registryService,
            IDsaSignatureService signatureService,
            IProcessService processService,
            IAppCommunicationService appCommunicationService,
            IMsiService msiService,
            IThread threadAdapter
        )
        {
            DownloadService = downloadService;
            FileService = fileService;
            SignatureService = signatureService;
            SystemService = systemService;
            RegistryService = registryService;
            ProcessService = processService;
            AppCommunicationService = appCommunicationService;
            MsiService = msiService;
            ThreadAdapter = threadAdapter;
        }

        /// <summary>
        /// Allows an update only when the OS version is at least the appcast minimum and the
        /// offered version is strictly newer than the product version of the installed executable.
        /// For example, installed 1.2.0 against offered 1.2.0 compares equal and is refused.
        /// Installed 1.2 counts as lower than 1.2.0, because a missing component compares as -1.
        /// Version throws on malformed text, and Update's catch handles that.
        /// </summary>
        public bool CanUpdate(IApplicationDataModel application)
        {
            Version windowsVersion = new Version(RegistryUtilities.GetWindowsVersion(SystemService, RegistryService).ToString());
            Version minVersion = new Version(application.MinimumSystemVersion);
            if (windowsVersion.CompareTo(minVersion) < 0)
            {
                logger.Debug($"OS version requirement not met.");
                return false;
            }

            string currentAppVersionPath = $@"{AppDomain.CurrentDomain.BaseDirectory}\LanteLor.exe";
            Version currentVersion = new Version(FileService.GetProductVersionFromPath(currentAppVersionPath));
            Version updateVersion = new Version(application.Version);
            if (currentVersion.CompareTo(updateVersion) >= 0)
            {
                logger.Debug($"Update version is lower than or equal to the current version of the app.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true both when no update applies and when the install step was reached. It
        /// returns false on cancellation, on any error and when the temp folder cannot be deleted.
        /// </summary>
        public async Task<bool> Update(string appcastUrl, string dsaPublicKey)
        {
            // Stays empty until a folder is created, which tells the finally block whether there
            // is anything to delete.
            string downloadPath = "";
            bool success = false;

            try
            {
                // Rotation happens at the start of every pass, even one that finds no update.
                MsiService.RotateMsiExecLogfile();
                IApplicationDataModel application = await DownloadService.DownloadAppcastJson(appcastUrl);
                logger.Info("Got appcast data:");
                logger.Info(application.ToString());
                if (CanUpdate(application))
                {
                    logger.Info("Update found.");
                    downloadPath = FileService.GetTempFolderPath(true);
                    // An empty path from GetTempFolderPath counts as a failure to create the
                    // folder.
                    if (downloadPath.Length > 0)
                    {
                        logger.Info($"Temporary download folder created ({downloadPath}).");
                        string updatePath = await DownloadService.DownloadUpdate(application.Url, downloadPath);
                        logger.Info($"Update downloaded into temp folder: {updatePath}");

                        // If either check fails, the throw below sends control to the general
                        // catch, so nothing is installed.
                        if (VerifyUpdate(updatePath, application.WindowsDsaSignature))
                        {
                            // Can block for about nine minutes: ten checks with a 60-second sleep
                            // between consecutive ones.
                            if (!CheckMsiServiceWithRetries())
                            {
                                throw new Exception("MSI installer service is still not available. Aborting install");
                            }

                            logger.Info("MSI installer service is free. Proceeding with install");

                            // The notification flag is written before the app is closed and the
                            // installer starts.
                            if (application.NotifyUser)
                            {
                                UpdateRegistryUtilities.SetUpdateNotificationFlag(true, RegistryService);
                            }

                            if (ProcessService.IsRunning("LanteLor"))
                            {
                                logger.Info($"Device health is currently running, shutting down...");
                                await AppCommunicationService.CloseDeviceHealthApp();
                            }
                            // InstallUpdate returns nothing, so reaching the next line counts as
                            // success.
                            InstallUpdate(updatePath);
                            success = true;
                        }
                        else
                        {
                            throw new Exception("Unable to verify update.");
                        }
                    }
                    else
                    {
                        throw new Exception($"Unable to create download folder ({downloadPath}).");
                    }
                }
                else
                {
                    logger.Info("No new update found.");
                }
                // Also reached when no update applies, so "nothing to do" returns true.
                success = true;
            }
            catch (TaskCanceledException)
            {
                // Cancellation of the shared download token arrives as TaskCanceledException.
                // Catching it ahead of the general catch logs it as a warning rather than an
                // error.
                logger.Warn("Encountered task cancellation");
                success = false;
            }
            catch (Exception ex)
            {
                logger.Error("Got error while updating", ex);
                success = false;
            }
            finally
            {
                // Cleanup can turn an otherwise successful pass into false. Its own exceptions are
                // caught so none escape Update.
                try
                {
                    if (downloadPath.Length > 0 && !FileService.DeleteTempFolder(downloadPath))
                    {
                        logger.Error($"Unable to remove download folder ({downloadPath}) and its contents.");
                        success = false;
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("Got error while deleting temp folder", ex);
                    success = false;
                }
            }

            return success;
        }

        /// <summary>
        /// Requires both the appcast ECDSA check on the file's double SHA-256 and the package's own
        /// signature check. Any exception, such as malformed Base64 or an unreadable file, counts
        /// as unverified.
        /// </summary>
        private bool VerifyUpdate(string pathToFile, string signatureFromAppcast)
        {
            try
            {
                byte[] hash;

                using (Stream fileStream = FileService.OpenRead(pathToFile))
                {
                    hash = SignatureService.DoubleSha256AsBytes(fileStream);
                }
                byte[] signature = SignatureService.GetSignatureBytes(signatureFromAppcast);

                bool isHashValid = SignatureService.Verify(hash, signature);
                bool isDigitalSignatureValid = MsiService.IsSigned(pathToFile);

                return isHashValid && isDigitalSignatureValid;
            }
            catch (Exception ex)
            {
                logger.Error("Error verifying update", ex);
                return false;
            }
        }

        /// <summary>
        /// Runs msiexec from the system directory and logs the output string it gets back.
        /// </summary>
        private void InstallUpdate(string updatePath)
        {
            logger.Info($"Installing update at {updatePath}");

            string pathToMsiExe = $@"{Environment.SystemDirectory}\msiexec.exe";

            // Details for logging: http://msdn.microsoft.com/en-us/library/aa367988.aspx
            // v = include verbose output
            // Lv+ overrides default til logging to include other log levels and append to the file
            
            string arguments = $@"/i ""{updatePath}"" /quiet /norestart /Lv+ C:\ProgramData\LanteLor\Logs\LanteLorUpdaterMsiExec.log";
            // The package path is quoted so paths with spaces stay one argument. /quiet and
            // /norestart keep the install unattended and stop it from rebooting the machine.
            string output = ProcessService.RunCommandGetOutput(pathToMsiExe, arguments, false);
            try
            {
                byte[] bytes = System.Text.Encoding.Unicode.GetBytes(output);
                byte[] utfBytes = System.Text.Encoding.Convert(System.Text.Encoding.Unicode, System.Text.Encoding.UTF8, bytes);
                logger.Error($"Failed to install update. Output: {System.Text.Encoding.UTF8.GetString(utfBytes)}");
            }
            catch(Exception e)
            {
                logger.Error($"Failed to capture output from failed installation at location {updatePath}", e);
            }
        }

        /// <summary>
        /// retriesLeft is tested before it is decremented. The value 10 passes the first test and
        /// becomes 9. The last attempt sees 1, leaves 0 and skips the sleep. That makes ten checks
        /// and nine waits before false is returned.
        /// </summary>
        private bool CheckMsiServiceWithRetries()
        {
            int retriesLeft = 10;
            while (retriesLeft-- > 0)
            {
                if (IsMsiServiceAvailable())
                {
                    logger.Debug("MSI installer service is available");
                    return true;
                }
                else if (retriesLeft > 0)
                {
                    logger.Info($"MSI installer service is busy. Waiting {60} seconds before trying again");
                    ThreadAdapter.Sleep((int)TimeSpan.FromSeconds(60).TotalMilliseconds);
                }
            }
            return false;
        }

        /// <summary>
        /// A stopped installer service counts as available straight away. When it is running, the
        /// answer depends on the global mutex check.
        /// </summary>
        private bool IsMsiServiceAvailable()
        {
            if (!MsiService.IsInstallerServiceRunning())
            {
                return true;
            }

            return MsiService.IsGlobalMutexAvailable();
        }
    }
}
