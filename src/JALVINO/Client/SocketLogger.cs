/*
 * Configures log4net once, in the static constructor, with one rolling file appender under the Log
 * folder. It exposes info, debug and error helpers over the logger named Logger.Info. Files roll
 * by both date and size: each name carries the date with a .log suffix, each file is capped at
 * 1MB, and -1 sets no limit on size-rolled backups. OnlineStateChangeEventArgs carries a settable
 * online flag for event handlers.
 */
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using System;
using System.IO;

namespace JALVINO.Client
{
    public static class SocketLogger
    {
        static SocketLogger()
        {
            RollingFileAppender[] appenders = new RollingFileAppender[]{
                 new RollingFileAppender{
                    File = "Log\\log",
                    Name = "Logger.Info"
                }
            };
            foreach (RollingFileAppender appender in appenders)
            {
                appender.AppendToFile = true;
                appender.RollingStyle = RollingFileAppender.RollingMode.Composite;
                appender.MaxSizeRollBackups = -1;
                appender.MaximumFileSize = "1MB";
                // MinimalLock opens the file only while writing, so other processes can open it
                // between writes.
                appender.LockingModel = new FileAppender.MinimalLock();
                appender.StaticLogFileName = false;
                appender.DatePattern = "yyyy-MM-dd'.log'";
                // Each entry starts with the literal "$$", then the date, then the message.
                appender.Layout = new PatternLayout("$$%date%message%newline");
                appender.ActivateOptions();
                BasicConfigurator.Configure(appender);
            }
            // All three helpers write through this logger, so configuration has to finish before
            // it is fetched.
            infolog = log4net.LogManager.GetLogger("Logger.Info");
        }
        /// <summary>
        /// Static field initializers run before the static constructor body, so the logger assigned
        /// in the constructor is the value that stays in use.
        /// </summary>
        private static ILog infolog = null;

        public static void Info(String message)
        {
            infolog.Info(message);
        }
        public static void Debug(string message, Exception ex = null)
        {
            if (ex == null)
                infolog.Debug(message);
            else
                infolog.Debug(message, ex);
        }
        public static void Error(string message, Exception ex = null)
        {
            if (ex == null)
                infolog.Error(message);
            else
                infolog.Error(message, ex);
        }
    }

    public class OnlineStateChangeEventArgs : EventArgs
    {
        public bool Online { get; set; }
        public OnlineStateChangeEventArgs() { }
    }
}
