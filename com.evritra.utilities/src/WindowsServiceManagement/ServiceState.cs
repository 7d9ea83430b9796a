/*
 * Service states numbered like ServiceControllerStatus, so GetServiceStatus casts straight across.
 */
namespace com.evritra.utilities.WindowsServiceManagement
{
    public enum ServiceState
    {
        Unknown = 0,
        Stop,
        StartPending,
        Start = 4
    }
}
