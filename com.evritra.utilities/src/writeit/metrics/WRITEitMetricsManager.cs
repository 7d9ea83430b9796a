/*
 * A single shared instance turns each usage event into a call to Send, with the event's name
 * followed by alternating field names and values. Send asks IsEnabled first, and IsEnabled reads
 * the opt-in setting from SettingsManager on every access. The class therefore keeps no state of
 * its own, and an opt-out stops the very next event. EnableMetrics and DisableMetrics both go
 * through SetOptIn, which writes that setting to the volatile location and, when asked to
 * remember, to the user location as well.
 */
using com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;

namespace com.evritra.utilities.writeit.metrics
{
    /// <summary>
    /// WRITEit's usage metrics. Each Log call makes one event of its values and hands it to the
    /// metrics service, but only while the user is opted in (setting UserMetricsOptn_IsUserOptin).
    /// </summary>
    public class WRITEitMetricsManager
    {
        private static WRITEitMetricsManager _instance = new WRITEitMetricsManager();

        public static WRITEitMetricsManager Instance
        {
            get { return _instance; }
        }

        /// <summary>True once the user has opted in; false before they answer and after they opt out.</summary>
        public bool IsEnabled
        {
            get { return SettingsManager.Instance.Get<bool>(SettingsKey.UserMetricsOptn_IsUserOptin); }
        }

        /// <summary>Opts the user in; remember keeps the choice in the user's settings, else it holds for this run.</summary>
        public void EnableMetrics(bool remember)
        {
            SetOptIn(true, remember);
        }

        public void DisableMetrics(bool remember)
        {
            SetOptIn(false, remember);
        }

        public void LogObjectClick(string objectName, Metrics.DeviceMode deviceMode)
        {
            // Arguments after the event name run as name, value pairs: here ObjectName then
            // objectName, DeviceMode then deviceMode.
            Send("ObjectClick", "ObjectName", objectName, "DeviceMode", deviceMode);
        }

        public void LogPenMenuClick(string settingControlName, string value, Metrics.DeviceMode deviceMode)
        {
            Send("PenMenuClick", "SettingControlName", settingControlName, "Value", value, "DeviceMode", deviceMode);
        }

        public void LogSettingChange_AnnotationOpacity(int opacityPercent, Metrics.DeviceMode deviceMode)
        {
            Send("SettingChange_AnnotationOpacity", "OpacityPercent", opacityPercent, "DeviceMode", deviceMode);
        }

        public void LogCanvasAction(Metrics.ObjectName objectName, Metrics.DeviceMode deviceMode, Metrics.CanvasActionType canvasActionType, string ExecutableFileName)
        {
            // Here ObjectName and CanvasActionType go to Send as enum values rather than strings.
            Send("CanvasAction", "ObjectName", objectName, "DeviceMode", deviceMode, "CanvasActionType", canvasActionType, "ExecutableFileName", ExecutableFileName);
        }

        public void LogAppStatusChange(string appStatusState, string appSource, string penType, Metrics.DeviceMode deviceMode)
        {
            Send("AppStatusChange", "AppStatusState", appStatusState, "AppSource", appSource, "PenType", penType, "DeviceMode", deviceMode);
        }

        public void LogAppInstalled(string appStatusState, Metrics.DeviceMode deviceMode)
        {
            Send("AppInstalled", "AppStatusState", appStatusState, "DeviceMode", deviceMode);
        }

        public void LogInsertGesture(string executableFileName, string gestureType, Metrics.DeviceMode deviceMode)
        {
            Send("InsertGesture", "ExecutableFileName", executableFileName, "GestureType", gestureType, "DeviceMode", deviceMode);
        }

        public void LogInsertText(string executableFileName, string insertType, Metrics.DeviceMode deviceMode, int numWords, Metrics.BubbleStatus bubbleStatus)
        {
            // Five pairs make ten values after the event name, and Send hands the array on
            // unchanged, so names and values must stay in step.
            Send("InsertText", "ExecutableFileName", executableFileName, "InsertType", insertType, "DeviceMode", deviceMode, "NumWords", numWords, "BubbleStatus", bubbleStatus);
        }

        public void LogSelfUpdate(string version, string result)
        {
            // The only event here without a DeviceMode pair.
            Send("SelfUpdate", "Version", version, "Result", result);
        }

        private static void SetOptIn(bool optIn, bool remember)
        {
            // With remember false only the Volatile location is written, so an opt-in kept earlier
            // in the User location is left as it was.
            SettingsManager.Instance.Set(SettingsKey.UserMetricsOptn_IsUserOptin, optIn,
                remember ? SettingsLocation.Volatile | SettingsLocation.User : SettingsLocation.Volatile);
        }

        private void Send(string eventName, params object[] namesAndValues)
        {
            // Nothing reaches MetricsService unless the user is opted in at the moment of the
            // call.
            if (IsEnabled)
            {
                MetricsService.Send(eventName, namesAndValues);
            }
        }
    }
}
