using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Automation;

namespace com.evritra.writeanywhere.Core
{
    /// <summary>
    /// The foreground window the pen writes over: what kind of application it is, read from its
    /// window class, title and program (for a Windows 10 app, the program of the app inside the
    /// frame), and its text fields, read through UI Automation.
    /// </summary>
    public class TargetWindow : IDisposable
    {
        private const string CoreWindowClass = "Windows.UI.Core.CoreWindow";
        private const string AppFrameWindowClass = "ApplicationFrameWindow";

        private static readonly string[] BrowserPrograms =
            { "chrome.exe", "firefox.exe", "iexplore.exe", "msedge.exe", "microsoftedge.exe", "microsoftedgecp.exe", "opera.exe" };
        private static readonly string[] OfficePrograms = { "winword.exe", "excel.exe", "powerpnt.exe", "outlook.exe", "onenote.exe" };
        private static readonly string[] ShellWindowClasses =
            { "Shell_TrayWnd", "Shell_SecondaryTrayWnd", "Progman", "WorkerW", "NotifyIconOverflowWindow", "TaskListThumbnailWnd", "MultitaskingViewFrame" };
        private static readonly string[] AddressBarIds = { "urlbar-input", "urlbar", "addressEditBox" };

        private readonly string _program;
        private readonly string _appProgram;
        private readonly string _windowText;
        private List<AutomationElementWrapper> _textFields = new List<AutomationElementWrapper>();
        private AutomationElementWrapper _focusedElement;

        public TargetWindow(IntPtr hWnd, IntPtr ownWindow)
            : this(hWnd, ownWindow, Native.GetWindowClassName(hWnd), GetWindowText(hWnd), ProgramOf(hWnd), ProgramOf(AppWindowOf(hWnd)))
        {
            IsWriteItSettingsWindow = Native.GetWindowProcessId(hWnd) == (uint)Process.GetCurrentProcess().Id;
            CurrentWindowAutomationElement = AutomationElementWrapper.FromHandle(hWnd);
            WindowClassMgr.Instance.CurrentWindowAutomationElement = CurrentWindowAutomationElement;
            _focusedElement = AutomationElementWrapper.FocusedElement;
        }

        /// <summary>Classifies a window from its class, title and program file names (lower or upper case).</summary>
        internal TargetWindow(IntPtr hWnd, IntPtr ownWindow, string windowClass, string windowText, string program, string appProgram)
        {
            _windowText = windowText ?? string.Empty;
            _program = (program ?? string.Empty).ToLowerInvariant();
            _appProgram = (appProgram ?? string.Empty).ToLowerInvariant();
            windowClass = windowClass ?? string.Empty;

            IsSupported = hWnd != IntPtr.Zero && hWnd != ownWindow && !IsWindowShellWindowClass(windowClass)
                && !IsWindowStartMenu(windowClass, _windowText) && !IsWindowActionCenter(windowClass, _windowText)
                && !IsWindowJumpList(_windowText, StringComparison.InvariantCultureIgnoreCase);
            IsMetroApp = windowClass == CoreWindowClass;
            IsUniversalApp = windowClass == AppFrameWindowClass;
            IsBrowser = BrowserPrograms.Contains(_program) || BrowserPrograms.Contains(_appProgram);
            IsChromeBrowser = _program == "chrome.exe";
            IsWin10MailApp = IsUniversalApp && (_appProgram == "hxoutlook.exe" || _appProgram == "hxmail.exe");
            IsWeatherApp = _appProgram == "microsoft.msn.weather.exe";
            IsWordpad = string.Equals(windowClass, "WordPadClass", StringComparison.OrdinalIgnoreCase);
            IsNotepad = string.Equals(windowClass, "Notepad", StringComparison.OrdinalIgnoreCase);
            IsOfficeTextbox = OfficePrograms.Contains(_program);
            IsFacebookPage = IsBrowser && _windowText.IndexOf("Facebook", StringComparison.OrdinalIgnoreCase) >= 0;
            IsReachItApp = _program.Contains("reachit") || _appProgram.Contains("reachit");
        }

        /// <summary>A window the pen can write over: not WRITEit's overlay, nor the taskbar, desktop, Start, Action Center or a jump list.</summary>
        public bool IsSupported { get; private set; }
        /// <summary>A Windows 8 Store (Metro) app's window.</summary>
        public bool IsMetroApp { get; private set; }
        /// <summary>A Windows 10 app in its frame window.</summary>
        public bool IsUniversalApp { get; private set; }
        public bool IsBrowser { get; private set; }
        public bool IsChromeBrowser { get; private set; }
        public bool IsWin10MailApp { get; private set; }
        public bool IsWeatherApp { get; private set; }
        public bool IsWordpad { get; private set; }
        public bool IsNotepad { get; private set; }
        /// <summary>An Office program (Word, Excel, PowerPoint, Outlook, OneNote), whose text boxes need the special copy and paste keys in some languages.</summary>
        public bool IsOfficeTextbox { get; private set; }
        public bool IsFacebookPage { get; private set; }
        /// <summary>Lenovo REACHit.</summary>
        public bool IsReachItApp { get; private set; }
        /// <summary>A window of WRITEit itself, such as its settings.</summary>
        public bool IsWriteItSettingsWindow { get; private set; }

        /// <summary>The window's UI Automation element; null when UI Automation cannot reach it.</summary>
        public AutomationElementWrapper CurrentWindowAutomationElement { get; private set; }

        public bool IsCurrentFieldPassword
        {
            get { return _focusedElement != null && _focusedElement.IsPasswordElement; }
        }

        /// <summary>The focused field is a browser's address bar (Chrome's "Address and search bar", Firefox's urlbar, Edge's address box).</summary>
        public bool IsBrowserAddressBar
        {
            get
            {
                return IsBrowser && _focusedElement != null && (AddressBarIds.Contains(_focusedElement.AutomationId)
                    || _focusedElement.Name.IndexOf("address", StringComparison.OrdinalIgnoreCase) >= 0);
            }
        }

        /// <summary>
        /// On Facebook in Firefox, with its search field focused: the search button beside the field,
        /// whose height the field's indicator takes. Else null.
        /// </summary>
        public AutomationElementWrapper FacebookFirefoxSearchSiblingButton
        {
            get
            {
                if (!IsFacebookPage || _program != "firefox.exe" || _focusedElement == null || CurrentWindowAutomationElement == null
                    || _focusedElement.Name.IndexOf("search", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    return null;
                }
                AutomationElementWrapper button = CurrentWindowAutomationElement.FindFirst(TreeScope.Descendants, new AndCondition(
                    new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Button, PropertyConditionFlags.None),
                    new PropertyCondition(AutomationElement.NameProperty, "Search", PropertyConditionFlags.IgnoreCase)));
                return button.Element != null ? button : null;
            }
        }

        public bool HasTextInputFields
        {
            get { return _textFields.Count > 0; }
        }

        public List<AutomationElementWrapper> getTextFieldsCollection()
        {
            return _textFields;
        }

        public AutomationElementWrapper getFocusedElement()
        {
            return _focusedElement;
        }

        /// <summary>The text fields become the focused element alone, when it is a text field.</summary>
        public void GetOnlyFocussedTextField()
        {
            _textFields = IsTextField(_focusedElement) ? new List<AutomationElementWrapper> { _focusedElement } : new List<AutomationElementWrapper>();
        }

        /// <summary>The text fields become every edit and document element of the window that takes text.</summary>
        public void GetAllTextFields()
        {
            List<AutomationElementWrapper> fields = new List<AutomationElementWrapper>();
            AutomationElementCollection found = CurrentWindowAutomationElement == null ? null : CurrentWindowAutomationElement.FindAll(TreeScope.Descendants,
                new OrCondition(new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Edit, PropertyConditionFlags.None),
                                new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Document, PropertyConditionFlags.None)));
            if (found != null)
            {
                fields.AddRange(found.Select(element => new AutomationElementWrapper(element)).Where(IsTextField));
            }
            if (IsTextField(_focusedElement) && !fields.Any(field => AutomationWrapper.Compare(field, _focusedElement)))
            {
                fields.Add(_focusedElement);
            }
            _textFields = fields;
        }

        public void Dispose()
        {
            if (WindowClassMgr.Instance.CurrentWindowAutomationElement == CurrentWindowAutomationElement)
            {
                WindowClassMgr.Instance.CurrentWindowAutomationElement = null;
            }
            CurrentWindowAutomationElement = null;
            _focusedElement = null;
            _textFields = new List<AutomationElementWrapper>();
        }

        /// <summary>An enabled edit or document element that takes the keyboard focus and is not read-only.</summary>
        private static bool IsTextField(AutomationElementWrapper element)
        {
            if (element == null || element.Element == null || !element.IsKeyboardFocusable
                || !true.Equals(element.GetCurrentPropertyValue(AutomationElement.IsEnabledProperty)))
            {
                return false;
            }
            string controlType = element.ControlTypeProgrammaticName;
            object value;
            return (controlType == ControlType.Edit.ProgrammaticName || controlType == ControlType.Document.ProgrammaticName)
                && !(element.TryGetCurrentPattern(ValuePattern.Pattern, out value) && ((ValuePattern)value).Current.IsReadOnly);
        }

        public static bool IsWindowShellWindowClass(string windowClass)
        {
            return ShellWindowClasses.Contains(windowClass);
        }

        /// <summary>The Start menu: Windows 10's "Start", Windows 8's launcher or Windows 7's menu.</summary>
        public static bool IsWindowStartMenu(string windowClass, string windowText)
        {
            return (windowClass == CoreWindowClass && string.Equals(windowText, "Start", StringComparison.OrdinalIgnoreCase))
                || windowClass == "ImmersiveLauncher" || windowClass == "DV2ControlHost";
        }

        public static bool IsWindowActionCenter(string windowClass, string windowText)
        {
            return windowClass == CoreWindowClass && string.Equals(windowText, "Action center", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>A taskbar jump list, titled "Jump List for …".</summary>
        public static bool IsWindowJumpList(string windowText, StringComparison comparison)
        {
            return windowText != null && windowText.StartsWith("Jump List", comparison);
        }

        /// <summary>An element of Chrome or of an app built on it (Chrome_RenderWidgetHostHWND, Chrome_WidgetWin_…).</summary>
        public static bool IsChromeApp(AutomationElementWrapper element)
        {
            return element != null && element.ClassName.StartsWith("Chrome_", StringComparison.Ordinal);
        }

        private static string GetWindowText(IntPtr hWnd)
        {
            StringBuilder text = new StringBuilder(512);
            return Native.GetWindowText(hWnd, text, text.Capacity) > 0 ? text.ToString() : string.Empty;
        }

        private static string ProgramOf(IntPtr hWnd)
        {
            return Path.GetFileName(Native.GetProcessPath(Native.GetWindowProcessId(hWnd)));
        }

        /// <summary>For a Windows 10 app's frame, the app's own window inside it; else the window itself.</summary>
        private static IntPtr AppWindowOf(IntPtr hWnd)
        {
            IntPtr appWindow = Native.GetWindowClassName(hWnd) == AppFrameWindowClass ? Native.FindWindowEx(hWnd, IntPtr.Zero, CoreWindowClass, null) : IntPtr.Zero;
            return appWindow != IntPtr.Zero ? appWindow : hWnd;
        }
    }
}
