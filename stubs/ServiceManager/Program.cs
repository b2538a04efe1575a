// Stand-in for the Windows service control tool sc.exe: "create <name> binPath= <command line>" and "delete <name>".
using System;
using System.IO;

namespace System.ServiceProcess
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length >= 2 && args[0] == "create")
            {
                int i = Array.IndexOf(args, "binPath=");
                if (i < 0 || i + 1 >= args.Length)
                    return Fail("binPath= is required");
                if (File.Exists(ServiceRegistry.CommandFile(args[1])))
                    return Fail("service " + args[1] + " already exists", 1073);
                File.WriteAllText(ServiceRegistry.CommandFile(args[1]), args[i + 1]);
                Console.WriteLine("[SC] CreateService " + args[1] + ": " + args[i + 1]);
                return 0;
            }
            if (args.Length >= 2 && args[0] == "delete")
            {
                if (!File.Exists(ServiceRegistry.CommandFile(args[1])))
                    return Fail("service " + args[1] + " does not exist", 1060);
                // Unlike sc.exe, which only marks a running service for deletion, this stub stops
                // the service first and then removes it at once.
                ServiceRegistry.Stop(args[1]);
                File.Delete(ServiceRegistry.CommandFile(args[1]));
                Console.WriteLine("[SC] DeleteService " + args[1]);
                return 0;
            }
            return Fail("usage: sc create <name> binPath= <command line> | sc delete <name>");
        }

        static int Fail(string message, int code = 1)
        {
            Console.Error.WriteLine("[SC] " + message);
            return code;
        }
    }
}
