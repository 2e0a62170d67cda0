using System;
using System.IO;

namespace VelriRel
{
    public static class LauncherUtil
    {
        /// <summary>
        /// A relative path, so the log lands in the current working directory like the other logs.
        /// </summary>
        private const string LOG_PATH = "launcher_log.txt";

        public static void Log(string message)
        {
            try
            {
                string logMessage = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}";
                File.AppendAllText(LOG_PATH, logMessage + Environment.NewLine);
            }
            catch
            {
                // Ignore logging errors
            }
        }

        public static void LogError(string message, Exception ex)
        {
            Log($"ERROR {message}: {ex.Message}");
        }
    }
}
