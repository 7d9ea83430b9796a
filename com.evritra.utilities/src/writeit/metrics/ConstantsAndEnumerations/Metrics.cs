/*
 * Nested enums give the fixed names that WRITEit's usage events use, and one helper reports
 * whether Windows is in tablet mode. Every log method of WRITEitMetricsManager except
 * LogSelfUpdate takes a DeviceMode, and some also take these enums directly, such as ObjectName,
 * CanvasActionType and BubbleStatus. GetCurrentDeviceMode reads the registry on each call, so its
 * answer follows the user switching modes.
 */
using Microsoft.Win32;

namespace com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations
{
    /// <summary>
    /// The names and values that WRITEit's usage events are made of, and the device mode each one carries.
    /// </summary>
    public static class Metrics
    {
        public enum DeviceMode { Desktop, Tablet }

        public enum ObjectName
        {
            AppPanel_SwitchToAnnotationInput, Canvas, CaptureCanvas, ClosePenMenuButton, Eraser_Tool_Button, ExitApp,
            Highlighter_Tool_Button, Ink_Tool_Button, LaunchOnion, MainWindow, NewCanvas, PenMenu, Settings, Settings_Button,
            SysTray, Trash_Tool_Button, TutorialLaunch, Undo_Tool_Button, WindowFeedback, WindowSettings,
            WindowToggleStrikeOff, WindowToggleStrikeOn
        }

        public enum CanvasActionType { Copy, Crop, Enter, EnterAnnotation, FocusChanged, Minimize, Save }

        public enum AppStatusState { New, Updated, Start, SHUTDOWN }

        public enum AppSource { OTA, Preload }

        public enum PenType { Unknown }

        public enum GestureType { Backspace, BigX, Hk_Copy, Hk_Delete, Hk_Insert, Return, SpaceBar, Tab }

        public enum InsertType { Ink, touch, OCR, Stroke, CopyPaste, SingleLine_Clip, TwoLine_FirstLine }

        public enum InsertTextType
        {
            ink, Command, EnterOverImage, EnterOverInk, INSERTED_DEWRITTEN, Space, TabOverInk,
            TryAlignTextToInkExactNoWhitespace, TryAlignTextToInkExactWithWhitespace
        }

        public enum BubbleStatus { Disabled, Hidden, Visible }

        public enum PenThickness { Small, Medium, Large }

        public enum HighlighterThickness { Thin, Medium, Thick }

        public enum SettingControlName { Ink_Tool_Color, Ink_Tool_Thickness, Highlighter_Tool_Color, Highlighter_Tool_Thickness }

        /// <summary>
        /// Tablet while Windows runs in tablet mode (the shell's TabletMode value is 1), else Desktop.
        /// </summary>
        public static DeviceMode GetCurrentDeviceMode()
        {
            // GetValue returns the default 0 when the value is absent, and null when the key
            // itself is missing.
            object tabletMode = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\ImmersiveShell", "TabletMode", 0);
            // Only a boxed int 1, which is how a DWORD of 1 reads, gives Tablet; 0, null or a
            // string "1" gives Desktop.
            return 1.Equals(tabletMode) ? DeviceMode.Tablet : DeviceMode.Desktop;
        }
    }
}
