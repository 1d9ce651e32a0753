// Stands in for the Common.Logging.NLog adapter package, which no registry here serves.
// App.config names it; every Common.Logging logger of the app writes to the NLog logger of the same name,
// so NLog.config decides where the log goes.
using System;
using Common.Logging.Configuration;
using Common.Logging.Factory;

namespace Common.Logging.NLog
{
    /// <summary>
    /// Creates Common.Logging loggers that write to NLog.
    /// </summary>
    public class NLogLoggerFactoryAdapter : AbstractCachingLoggerFactoryAdapter
    {
        public NLogLoggerFactoryAdapter()
        {
        }

        public NLogLoggerFactoryAdapter(NameValueCollection properties)
        {
        }

        protected override ILog CreateLogger(string name)
        {
            return new NLogLogger(global::NLog.LogManager.GetLogger(name));
        }
    }

    /// <summary>
    /// A Common.Logging logger that hands each entry to an NLog logger.
    /// </summary>
    public class NLogLogger : AbstractLogger
    {
        private readonly global::NLog.Logger logger;

        public NLogLogger(global::NLog.Logger logger)
        {
            this.logger = logger;
        }

        public override bool IsTraceEnabled => this.logger.IsTraceEnabled;

        public override bool IsDebugEnabled => this.logger.IsDebugEnabled;

        public override bool IsInfoEnabled => this.logger.IsInfoEnabled;

        public override bool IsWarnEnabled => this.logger.IsWarnEnabled;

        public override bool IsErrorEnabled => this.logger.IsErrorEnabled;

        public override bool IsFatalEnabled => this.logger.IsFatalEnabled;

        protected override void WriteInternal(LogLevel level, object message, Exception exception)
        {
            var nlogLevel = ToNLogLevel(level);
            if (nlogLevel != null && this.logger.IsEnabled(nlogLevel))
            {
                this.logger.Log(new global::NLog.LogEventInfo(nlogLevel, this.logger.Name, null, "{0}", new[] { message }, exception));
            }
        }

        private static global::NLog.LogLevel ToNLogLevel(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.All:
                case LogLevel.Trace:
                    return global::NLog.LogLevel.Trace;
                case LogLevel.Debug:
                    return global::NLog.LogLevel.Debug;
                case LogLevel.Info:
                    return global::NLog.LogLevel.Info;
                case LogLevel.Warn:
                    return global::NLog.LogLevel.Warn;
                case LogLevel.Error:
                    return global::NLog.LogLevel.Error;
                case LogLevel.Fatal:
                    return global::NLog.LogLevel.Fatal;
                default:
                    return null;
            }
        }
    }
}
