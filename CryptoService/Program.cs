/*
 * Entry point that runs three process security steps before anything else. It then runs the same
 * ServiceMain in one of two ways: interactively from a console until a line is read, or under the
 * Windows service control manager.
 */
using System;
using System.ServiceProcess;
using LanteLorLibrary.Utilities;

namespace CryptoService
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            SecurityUtilities.EnforceSecureLoadLibraries(new Win32Wrapper());
            SecurityUtilities.EnsureServiceIsRunningFromProgramFiles();
            SecurityUtilities.SetCurrentProcessDACLToAllowLimitedDetailQueries();

            if (isRunningAsCommandLineApplication)
            {
                var serviceMain = new ServiceMain();
                serviceMain.StartAndWaitForInput(args);
            }
            else
            {
                ServiceBase.Run(new ServiceBase[]
                {
                    new ServiceMain()
                });
            }
        }

        /// <summary>
        /// Environment.UserInteractive is false when the service control manager launches the
        /// process, so only a console launch takes the interactive branch.
        /// </summary>
        private static bool isRunningAsCommandLineApplication
        {
            get { return Environment.UserInteractive; }
        }
    }
}
