/*
 * Gives each user a salt kept in the registry and answers account questions through WMI. A new
 * salt is 32 random bytes from the injected or system generator, stored as base64. The console
 * user's name and whether an account requires a password both come from WQL queries in root\cimv2.
 */
using Common.Logging;
using System;
using System.Linq;
using System.Security.Cryptography;

namespace LanteLorLibrary.Utilities.Services
{
    public class UserService : IUserService
    {
        private const int SaltLength = 32;
        private static readonly ILog logger = LogManager.GetLogger<UserService>();
        private readonly IRegistryService registryService;
        private readonly IWmiService wmiService;
        private readonly RandomNumberGenerator randomNumberGenerator;

        /// <param name="processService">Not needed: the account facts come through WMI.</param>
        /// <param name="wmiService">Answers the account queries; null for <see cref="WmiService"/>.</param>
        /// <param name="randomNumberGenerator">Makes new salts; null for the system's cryptographic generator.</param>
        public UserService(IProcessService processService, IRegistryService registryService,
            IWmiService wmiService = null, RandomNumberGenerator randomNumberGenerator = null)
        {
            this.registryService = registryService;
            this.wmiService = wmiService ?? new WmiService();
            this.randomNumberGenerator = randomNumberGenerator ?? RandomNumberGenerator.Create();
        }

        public string GetAndStoreSalt()
        {
            var salt = RegistryUtilities.GetSalt(registryService);
            // A missing salt and an empty salt are treated the same: both make a new one.
            if (string.IsNullOrEmpty(salt))
            {
                logger.Info("No salt stored for this user, making a new one");
                var bytes = new byte[SaltLength];
                randomNumberGenerator.GetBytes(bytes);
                // 32 bytes encode to 44 base64 characters, ending in one '=' of padding.
                salt = Convert.ToBase64String(bytes);
                RegistryUtilities.SetSalt(salt, registryService);
            }

            return salt;
        }

        public string GetCurrentUserName()
        {
            // Takes the first result whose UserName is a non-empty string; results without that
            // value are skipped.
            var consoleUser = wmiService.Query(@"root\cimv2", "SELECT UserName FROM Win32_ComputerSystem")
                .Select(system => system.TryGetValue("UserName", out var name) ? name as string : null)
                .FirstOrDefault(name => !string.IsNullOrEmpty(name));
            // A value such as "DOMAIN\name" becomes "name". With no console user, this falls back
            // to Environment.UserName, the account this process runs as.
            return consoleUser?.Split('\\').Last() ?? Environment.UserName;
        }

        public bool IsPasswordSet(string userName)
        {
            // Backslashes are doubled before quotes are escaped, so the backslash added before a
            // quote is not doubled again: a'b becomes a\'b. The result is true only when a
            // matching account has PasswordRequired set to true; no match gives false.
            return wmiService.Query(@"root\cimv2", $"SELECT PasswordRequired FROM Win32_UserAccount WHERE Name = '{userName.Replace("\\", "\\\\").Replace("'", "\\'")}'")
                .Any(account => account.TryGetValue("PasswordRequired", out var required) && required as bool? == true);
        }
    }
}
