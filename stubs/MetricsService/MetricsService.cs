// Stand-in for the metrics service, the host that WRITEit's usage events go to (compiled into
// com.evritra.utilities): each event is written to the program's log (DesktopLogger) as one line, e.g.
// "Metrics event ObjectClick: ObjectName=Trash_Tool_Button, DeviceMode=Desktop".
using System.Text;

namespace com.evritra.utilities.writeit.metrics
{
    internal static class MetricsService
    {
        /// <param name="namesAndValues">Each value follows its name.</param>
        public static void Send(string eventName, object[] namesAndValues)
        {
            StringBuilder line = new StringBuilder("Metrics event " + eventName + ":");
            for (int i = 0; i + 1 < namesAndValues.Length; i += 2)
            {
                line.Append(i == 0 ? " " : ", ").Append(namesAndValues[i]).Append('=').Append(namesAndValues[i + 1]);
            }
            DesktopLogger.WriteLine(line.ToString());
        }
    }
}
