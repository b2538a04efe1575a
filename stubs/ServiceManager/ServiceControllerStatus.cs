// Stand-in for the Windows service manager: the states of a service that callers wait for.
namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }
}
