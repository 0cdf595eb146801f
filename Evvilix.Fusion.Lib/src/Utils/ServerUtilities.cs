/*
 * Restarts the server by writing a warning to the Windows event log under a fixed source and then
 * launching the current executable again with a restart argument.
 */
using System;
using System.Diagnostics;

namespace Evvilix.Fusion.Lib.Utils
{
    public static class ServerUtilities
    {
        private const string EVENT_LOG_SOURCE = "Evvilix.Fusion.Service";

        public static void RestartApplicationServer(string message)
        {
            // The current command line is appended, so the log entry shows how the process was
            // started.
            message = string.Format("{0}\r\n\r\nThe server is going to be restarted... now calling{1} restart", message,
                                    Environment.CommandLine);

            // Log the exception and stack trace to the application event log and then restart
            EventLog.WriteEntry(EVENT_LOG_SOURCE, message, EventLogEntryType.Warning);

            // Restart the process


            var restartServerProcessInfo = new ProcessStartInfo
            {
                Arguments = "restart",
                CreateNoWindow = true,
                FileName = Process.GetCurrentProcess().MainModule.FileName
            };


            // The current process keeps running after this call returns.
            Process.Start(restartServerProcessInfo);
        }
    }
}
