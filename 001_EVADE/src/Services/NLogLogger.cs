using System;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace EVADE.Services
{
    /// <summary>
    /// Writes the program's log with NLog, one file a day, into the Logs folder under the user's
    /// roaming application data: the folder that the Logs button opens.
    /// </summary>
    public class NLogLogger : ILogger
    {
        private readonly Logger _logger;

        public NLogLogger()
        {
            var config = new LoggingConfiguration();
            config.AddRuleForAllLevels(new FileTarget("file")
            {
                FileName = "${specialfolder:folder=ApplicationData}/EVADE/Logs/EVADE-${shortdate}.log",
                Layout = "${longdate} ${level:uppercase=true} ${message}${onexception:${newline}${exception:format=tostring}}"
            });
            LogManager.Configuration = config;
            _logger = LogManager.GetLogger("EVADE");
        }

        public void Log(Severity severity, string message)
        {
            Log(severity, message, null);
        }

        public void Log(Severity severity, string message, Exception ex)
        {
            var level = severity switch
            {
                Severity.Error => LogLevel.Error,
                Severity.Warning => LogLevel.Warn,
                _ => LogLevel.Info
            };
            _logger.Log(level, ex, message);
        }
    }
}
