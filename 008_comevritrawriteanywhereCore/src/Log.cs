using System;
using System.IO;
using com.evritra.utilities;

namespace com.evritra.writeanywhere.Core
{
    /// <summary>
    /// The log of user data events (such as the user's id), WRITEit.UserData.log beside the program's
    /// log. Lines between Open and Close go through one open file; a line written while it is closed
    /// opens and closes it for that line. Logging never stops the program.
    /// </summary>
    public static class Log
    {
        private static readonly object _lock = new object();
        private static StreamWriter _writer;

        public static string FilePath { get; } = Path.Combine(Path.GetDirectoryName(DesktopLogger.LogFilePath), "WRITEit.UserData.log");

        public static void Open()
        {
            lock (_lock)
            {
                try
                {
                    if (_writer == null)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                        _writer = new StreamWriter(FilePath, true);
                    }
                }
                catch (Exception ex)
                {
                    DesktopLogger.WriteLine("Log cannot open " + FilePath + ": ", ex);
                }
            }
        }

        public static void Out(string message, bool isError)
        {
            lock (_lock)
            {
                bool openedHere = _writer == null;
                if (openedHere)
                {
                    Open();
                }
                try
                {
                    _writer?.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}", DateTime.Now, isError ? "ERROR" : "INFO", message);
                }
                catch (Exception ex)
                {
                    DesktopLogger.WriteLine("Log cannot write: ", ex);
                }
                if (openedHere)
                {
                    Close();
                }
            }
        }

        public static void Close()
        {
            lock (_lock)
            {
                try
                {
                    _writer?.Dispose();
                }
                catch (Exception ex)
                {
                    DesktopLogger.WriteLine("Log cannot close: ", ex);
                }
                _writer = null;
            }
        }
    }
}
