/*
 * Static helpers that turn an NLog level on or off in every rule of the current configuration and
 * report the current level state; verbose means Debug.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;

namespace LanteLor.Models
{
    public static class NLogLogLevel
    {
        public static void EnableLoggingLevel(LogLevel logLevel)
        {

            foreach (var rule in LogManager.Configuration.LoggingRules)
            {
                if (!rule.IsLoggingEnabledForLevel(logLevel))
                {
                    rule.EnableLoggingForLevel(logLevel);
                }
            }
            // Makes the loggers that already exist pick up the changed rules.
            LogManager.ReconfigExistingLoggers();
        }

        public static void DisableLoggingLevel(LogLevel logLevel)
        {
            foreach (var rule in LogManager.Configuration.LoggingRules)
            {
                if (rule.IsLoggingEnabledForLevel(logLevel))
                {
                    rule.DisableLoggingForLevel(logLevel);
                }
            }
            LogManager.ReconfigExistingLoggers();
        }

        public static IList<LogLevel> GetLogLevel()
        {
            // Returns one entry per rule, holding that rule's first level, or null for a rule with
            // no levels.
            return LogManager.Configuration.LoggingRules.Select(r => r.Levels.FirstOrDefault()).ToList();
        }

        public static void SetVerboseLogging(bool on)
        {
            if (on)
            {
                EnableLoggingLevel(LogLevel.Debug);
            }
            else
            {
                DisableLoggingLevel(LogLevel.Debug);
            }
        }

        public static bool VerboseLogging
        {
            // True when any single rule has Debug enabled, so a partly enabled setup still reads
            // as verbose.
            get { return LogManager.Configuration.LoggingRules.Any(r => r.IsLoggingEnabledForLevel(LogLevel.Debug)); }
        }
    }
}
