namespace com.evritra.writeanywhere.Core
{
    /// <summary>
    /// Keeps the UI Automation element of the window the pen last wrote over (set by each new
    /// TargetWindow), for code that has no TargetWindow at hand.
    /// </summary>
    public sealed class WindowClassMgr
    {
        private static WindowClassMgr _instance = new WindowClassMgr();

        public static WindowClassMgr Instance
        {
            get { return _instance; }
        }

        private WindowClassMgr()
        {
        }

        public AutomationElementWrapper CurrentWindowAutomationElement { get; internal set; }
    }
}
