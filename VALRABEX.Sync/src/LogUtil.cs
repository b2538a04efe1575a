using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace VALRABEX.Sync
{
    /// <summary>
    /// Sets up log4net in code for the console programs.
    /// </summary>
    public static class LogUtil
    {
        /// <summary>
        /// Sends every logger's messages to file (appended, rolled over at 10 MB, 5 old files kept)
        /// and, when toConsole is set, to the console too. Returns a logger named after the calling
        /// program.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILog InitLogging(string file, bool toConsole)
        {
            var layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline");
            layout.ActivateOptions();

            var fileAppender = new RollingFileAppender()
            {
                File = file,
                Encoding = new UTF8Encoding(false),
                AppendToFile = true,
                RollingStyle = RollingFileAppender.RollingMode.Size,
                MaximumFileSize = "10MB",
                MaxSizeRollBackups = 5,
                StaticLogFileName = true,
                LockingModel = new FileAppender.MinimalLock(),
                Layout = layout
            };
            fileAppender.ActivateOptions();
            BasicConfigurator.Configure(fileAppender);

            if (toConsole)
            {
                var consoleAppender = new ConsoleAppender() { Layout = layout };
                consoleAppender.ActivateOptions();
                BasicConfigurator.Configure(consoleAppender);
            }

            return LogManager.GetLogger(Assembly.GetCallingAssembly().GetName().Name);
        }
    }
}
