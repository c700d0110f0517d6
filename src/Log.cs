using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace ValteMex.Logging
{
    /// <summary>
    /// Hands on to log4net under the class that declares the Log.
    /// </summary>
    public class Log
    {
        private const string FileName = "ValteMex.Diagnostics.log";

        private readonly ILog log;

        /// <summary>
        /// Meant for a static field initializer: the caller's class names the logger.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Log()
        {
            log = LogManager.GetLogger(new StackFrame(1).GetMethod().DeclaringType);
        }

        /// <summary>
        /// Logs everything to FileName in outputDirectory; without one, in the temp folder.
        /// </summary>
        public static void Configure(string outputDirectory)
        {
            if (string.IsNullOrEmpty(outputDirectory))
            {
                outputDirectory = Path.GetTempPath();
            }
            PatternLayout layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline%exception");
            FileAppender appender = new FileAppender();
            appender.File = Path.Combine(outputDirectory, FileName);
            appender.Layout = layout;
            appender.ActivateOptions();
            BasicConfigurator.Configure(appender);
        }

        public void Debug(object message)
        {
            log.Debug(message);
        }

        public void DebugFormat(string format, params object[] args)
        {
            log.DebugFormat(format, args);
        }

        public void Info(object message)
        {
            log.Info(message);
        }

        public void Error(object message)
        {
            log.Error(message);
        }

        public void Error(object message, Exception exception)
        {
            log.Error(message, exception);
        }
    }
}
