using System;
using log4net;

namespace CyvaVio.Authenticator.Desktop
{
    /// <summary>
    /// Writes the authenticator's messages through log4net. The last error is kept for
    /// Configure.GetLastError. Setting the environment variable CyvaVio.Authenticator.Desktop:Log
    /// to a value that includes ":trace" also sends every message to trace output.
    /// </summary>
    public class Log
    {
        private readonly ILog log;
        private static readonly bool trace = (Environment.GetEnvironmentVariable(Constants.EnvironmentVariableLog) ?? string.Empty).Contains(Constants.EnvironmentVariableLogValueTrace);

        public static string LastError { get; private set; } = string.Empty;

        public Log(Type type)
        {
            log = LogManager.GetLogger(type);
        }

        public void LogInfo(string message)
        {
            log.Info(message);
            Trace("INFO", message);
        }

        public void LogError(string message)
        {
            LastError = message;
            log.Error(message);
            Trace("ERROR", message);
        }

        private void Trace(string level, string message)
        {
            if (trace)
            {
                System.Diagnostics.Trace.WriteLine($"{DateTime.Now:O} {level} {log.Logger.Name}: {message}");
            }
        }
    }
}
