using System;
using System.IO;

namespace QUAREVAN.Utils
{
    /// <summary>
    /// Message levels. The launcher names them Info, Warning and Error, the DOIs VERBOSE_LEVEL_*;
    /// both names of a level are the same value.
    /// </summary>
    public enum LogMessageType
    {
        Info,
        Warning,
        Error,
        VERBOSE_LEVEL_INFO  = Info,
        VERBOSE_LEVEL_WARN  = Warning,
        VERBOSE_LEVEL_ERROR = Error
    }

    /// <summary>
    /// Appends dated lines to the product's log file in the temp folder.
    /// </summary>
    public static class Log
    {
        private static readonly String FilePath = Path.Combine(Path.GetTempPath(), "QUAREVAN.log");
        private static readonly Object _lock = new Object();

        public static void Write(String source, String message, LogMessageType type)
        {
            String line = String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}{4}", DateTime.Now, type, source, message, Environment.NewLine);

            // A log that can't be written must never stop the caller.
            try
            {
                lock (_lock)
                {
                    File.AppendAllText(FilePath, line);
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }
    }
}
