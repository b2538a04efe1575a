// Stand-in for the Windows service manager: System.ServiceProcess.ServiceController over the services kept by ServiceRegistry.
using System.Threading;

namespace System.ServiceProcess
{
    public class ServiceController
    {
        readonly string name;

        public ServiceController(string name)
        {
            this.name = name;
        }

        /// <summary>Running while the started process lives, else Stopped; throws for an unknown service.</summary>
        public ServiceControllerStatus Status
        {
            get
            {
                ServiceRegistry.CommandLine(name);
                return ServiceRegistry.RunningPid(name) > 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
            }
        }

        public void Start()
        {
            ServiceRegistry.Start(name);
        }

        public void Stop()
        {
            ServiceRegistry.CommandLine(name);
            ServiceRegistry.Stop(name);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            while (Status != desiredStatus)
                Thread.Sleep(250);
        }

        public void Close()
        {
        }
    }
}
