using System;
using System.IO;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;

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
        private static DEBUG_LEVEL _level;

        public static readonly string LogFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Evritra", "Logs", System.Diagnostics.Process.GetCurrentProcess().ProcessName + ".log");

        /// <summary>
        /// Takes the lowest level written from the setting DesktopLogger_Level: INTERMEDIATE (the
        /// default) writes every line, EXCEPTION only the errors.
        /// </summary>
        public static void Initialize(SettingsManager settings)
        {
            string level;
            if (settings.TryGet(SettingsKey.DesktopLogger_Level, out level))
            {
                Enum.TryParse(level, true, out _level);
            }
        }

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
            if (level < _level)
            {
                return;
            }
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
                if (_writer != null)
                {
                    _writer.Flush();
                }
            }
        }
    }
}
