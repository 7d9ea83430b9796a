using System;
using System.ServiceProcess;

namespace com.evritra.utilities.WindowsServiceManagement
{
    /// <summary>
    /// Queries and changes Windows services through the service control manager and the service's
    /// start type in the registry (HKLM\SYSTEM\CurrentControlSet\Services\NAME, value Start).
    /// </summary>
    public static class CustomServiceControlManager
    {
        public const int StartTypeDemand = 3;
        public const int StartTypeDisabled = 4;

        private const string ServicesKey = @"SYSTEM\CurrentControlSet\Services\";
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// The service's state, or Unknown when the service or the service manager cannot be read.
        /// </summary>
        public static ServiceState GetServiceStatus(string serviceName)
        {
            try
            {
                using (ServiceController controller = new ServiceController(serviceName))
                {
                    return (ServiceState)(int)controller.Status;
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("GetServiceStatus(" + serviceName + ") failed: ", ex);
                return ServiceState.Unknown;
            }
        }

        /// <summary>Sets the start type in the registry; throws when the key cannot be written.</summary>
        public static void SetStartType(string serviceName, int startType)
        {
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(ServicesKey + serviceName))
            {
                key.SetValue("Start", startType, Microsoft.Win32.RegistryValueKind.DWord);
            }
        }

        /// <summary>Stops the service and waits for it; throws on failure.</summary>
        public static void StopService(string serviceName)
        {
            using (ServiceController controller = new ServiceController(serviceName))
            {
                if (controller.Status != ServiceControllerStatus.Stopped)
                {
                    controller.Stop();
                    controller.WaitForStatus(ServiceControllerStatus.Stopped, Timeout);
                }
            }
        }

        /// <summary>Starts the service and waits for it; throws on failure.</summary>
        public static void StartService(string serviceName)
        {
            using (ServiceController controller = new ServiceController(serviceName))
            {
                if (controller.Status != ServiceControllerStatus.Running)
                {
                    controller.Start();
                    controller.WaitForStatus(ServiceControllerStatus.Running, Timeout);
                }
            }
        }
    }
}
