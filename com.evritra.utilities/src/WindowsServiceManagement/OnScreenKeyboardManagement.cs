namespace com.evritra.utilities.WindowsServiceManagement
{
    /// <summary>
    /// Turns the on-screen keyboard service (TabletInputService) off and on: its start type in the
    /// registry first, then the running service. Throws when either step fails.
    /// </summary>
    public static class OnScreenKeyboardManagement
    {
        public const string ServiceName = "TabletInputService";

        public static void DisableOSK()
        {
            CustomServiceControlManager.SetStartType(ServiceName, CustomServiceControlManager.StartTypeDisabled);
            CustomServiceControlManager.StopService(ServiceName);
        }

        public static void EnableOSK()
        {
            CustomServiceControlManager.SetStartType(ServiceName, CustomServiceControlManager.StartTypeDemand);
            CustomServiceControlManager.StartService(ServiceName);
        }
    }
}
