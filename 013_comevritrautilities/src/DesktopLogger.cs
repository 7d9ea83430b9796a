using System;
using System.IO;

namespace com.evritra.utilities
{
    /// <summary>
    /// The program's log: one text file per process name under the local application data folder,
    /// each line stamped with the time and thread.
    /// </summary>
    public static class DesktopLogger
    {
        public enum DEBUG_LEVEL
        {
            INTERMEDIATE,
            EXCEPTION
        }

        private static readonly object _lock = new object();
        private static StreamWriter _writer;

        public static string LogFilePath { get; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Evritra", "Logs", System.Diagnostics.Process.GetCurrentProcess().ProcessName + ".log");

        public static void WriteLine(string message)
        {
            WriteLine(message, DEBUG_LEVEL.INTERMEDIATE);
        }

        public static void WriteLine(string message, Exception exception)
        {
            WriteLine(message + exception, DEBUG_LEVEL.EXCEPTION);
        }

        public static void WriteLine(string message, DEBUG_LEVEL level)
        {
            try
            {
                lock (_lock)
                {
                    if (_writer == null)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                        _writer = new StreamWriter(LogFilePath, true) { AutoFlush = true };
                    }
                    _writer.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}", DateTime.Now,
                        System.Threading.Thread.CurrentThread.ManagedThreadId, level, message);
                }
            }
            catch (Exception)
            {
                // Logging never stops the program.
            }
        }

        public static void Flush()
        {
            lock (_lock)
            {
                _writer?.Flush();
            }
        }
    }
}
