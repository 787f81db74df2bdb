using System;
using System.IO;

namespace Prinetix.ImagingSystem
{
    /// <summary>
    /// Appends time-stamped lines to the log file in the data folder.
    /// </summary>
    public class Logger
    {
        private readonly object _Lock = new object();

        public Logger(string logFilePath)
        {
            LogFilePath = logFilePath;
        }

        public string LogFilePath { get; private set; }

        public void LogMessage(string m)
        {
            lock (_Lock)
            {
                File.AppendAllText(LogFilePath, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff}  {1}{2}", DateTime.Now, m, Environment.NewLine));
            }
        }

        /// <summary>
        /// Copies the log to "&lt;name&gt;_yyyyMMdd_HHmmss.bak" beside it and starts a new log.
        /// </summary>
        public void BackUp()
        {
            lock (_Lock)
            {
                if (!File.Exists(LogFilePath))
                    return;
                string backup = Path.Combine(Path.GetDirectoryName(LogFilePath),
                    string.Format("{0}_{1:yyyyMMdd_HHmmss}.bak", Path.GetFileNameWithoutExtension(LogFilePath), DateTime.Now));
                File.Copy(LogFilePath, backup, true);
                File.Delete(LogFilePath);
            }
        }
    }
}
