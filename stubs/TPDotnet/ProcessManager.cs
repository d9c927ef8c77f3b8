// Stand-in for TPDotnet.TechServices.ProcessManagement.ProcessManagerService of the TP.net framework,
// a host that can't be had here: it counts the processes of this machine that run an assembly.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace TPDotnet.TechServices.ProcessManagement.ProcessManagerService
{
    public class TSProcessManagerInterface
    {
        public int GetNumberOfInstances(string machineName, string assemblyName)
        {
            return Process.GetProcesses().Count(process => Runs(process, assemblyName));
        }

        public void KillMe()
        {
            Environment.Exit(0);
        }

        // Mono names the processes of its programs after itself; their assembly is on the command line.
        private static bool Runs(Process process, string assemblyName)
        {
            try
            {
                return process.ProcessName == assemblyName
                    || process.ProcessName.StartsWith("mono")
                    && File.ReadAllText("/proc/" + process.Id + "/cmdline").Split('\0').Any(arg => Path.GetFileNameWithoutExtension(arg) == assemblyName);
            }
            catch (Exception)
            {
                return false; // the process ended meanwhile
            }
        }
    }
}
