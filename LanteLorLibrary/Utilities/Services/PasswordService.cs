/*
 * Answers whether the current user has a password. PasswordService looks up the current user name
 * and asks PasswordPresenceCache, which calls the user service only when it holds no answer
 * younger than an hour for that name.
 */
using System;
using System.Collections.Concurrent;

namespace LanteLorLibrary.Utilities.Services
{
    public class PasswordPresenceCache : IPasswordPresenceCache
    {
        private static readonly TimeSpan Lifetime = TimeSpan.FromHours(1);
        /// <summary>
        /// Names are compared ignoring case, so differently cased user names share one entry.
        /// </summary>
        private readonly ConcurrentDictionary<string, Tuple<bool, DateTime>> answers = new ConcurrentDictionary<string, Tuple<bool, DateTime>>(StringComparer.OrdinalIgnoreCase);
        private readonly IUserService userService;
        private readonly ITimeService timeService;

        /// <param name="timeService">The clock; null for <see cref="TimeService"/>.</param>
        public PasswordPresenceCache(IUserService userService, ITimeService timeService)
        {
            this.userService = userService;
            this.timeService = timeService ?? new TimeService();
        }

        public bool IsPasswordSet(string userName)
        {
            var now = timeService.UtcNow;
            // An answer is reused while its age is at most an hour; for example, one stored at
            // 10:00 is still used at 11:00 and is asked again at 11:00:01.
            if (!answers.TryGetValue(userName, out var answer) || now - answer.Item2 > Lifetime)
            {
                answer = Tuple.Create(userService.IsPasswordSet(userName), now);
                answers[userName] = answer;
            }

            return answer.Item1;
        }
    }

    public class PasswordService : IPasswordService
    {
        private readonly IUserService userService;
        private readonly IPasswordPresenceCache passwordPresenceCache;

        public PasswordService(IUserService userService, IPasswordPresenceCache passwordPresenceCache)
        {
            this.userService = userService;
            this.passwordPresenceCache = passwordPresenceCache;
        }

        public bool IsPasswordSet()
        {
            return passwordPresenceCache.IsPasswordSet(userService.GetCurrentUserName());
        }
    }
}
