/*
 * Times a block from construction to disposal, logging a start line at debug level and the elapsed
 * milliseconds at info level.
 */
using Common.Logging;
using System;
using System.Diagnostics;

namespace LanteLorLibrary.Utilities
{
    /// <summary>
    /// Logs how long the block of a <c>using</c> statement took.
    /// </summary>
    public class CodeTimer : IDisposable
    {
        private readonly ILog logger;
        private readonly string label;
        /// <summary>
        /// Starts counting as the object is built, so the time includes the constructor's debug
        /// log.
        /// </summary>
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();

        public CodeTimer(ILog logger, string label)
        {
            this.logger = logger;
            this.label = label;
            logger.Debug($"{label}: started");
        }

        public void Dispose()
        {
            stopwatch.Stop();
            logger.Info($"{label}: took {stopwatch.ElapsedMilliseconds} ms");
        }
    }
}
