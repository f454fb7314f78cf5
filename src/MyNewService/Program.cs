/*
 * Entry point that first makes sure it runs elevated, relaunching itself through the runas verb if
 * not. Run interactively, it acts as a console tool: the concatenated arguments select install,
 * uninstall, start or stop for the service named WDTService. Each action is guarded by whether
 * that service exists and by its current status, and any other argument creates the event log
 * source. Without a user session, it hands control to the service runtime with a new WDTService.
 */
using System;
using System.ServiceProcess;
using System.Configuration.Install;
using System.Reflection;
using System.Diagnostics;
using System.Security.Principal;
using System.Linq;
namespace MyNewService
{

    static class Program
    {
        private static void Main(string[] args)
        {
            // Installing, starting and stopping services all need administrator rights, so a
            // non-elevated process passes its arguments to an elevated copy and exits.
            if (!DetectAdmin())
            {
                StartAsAdmin(args);
                return;
            }
            //check if running as service or console
            if (Environment.UserInteractive)
            {

                //Running in cosole modse
                //parse command line arg
                String cmd = String.Concat(args);
                // Looked up once: the controller's Status is the state at this lookup, and null
                // means no service of that name is installed.
                var service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == "WDTService");
                switch (cmd)
                {
                    case "/Commit":
                        break;

                    case "--install":
                        if (service != null)
                        {
                            Console.WriteLine("Service already installed");
                            break;
                        }
                        Console.WriteLine("Instaling service...");
                        //Please note it requires administration rights to install the service and administration rights to start and stop the service
                        ManagedInstallerClass.InstallHelper(new string[] { Assembly.GetExecutingAssembly().Location });
                        break;
                    
                    case "--uninstall":
                        if (service == null)
                        {
                            Console.WriteLine("Service not installed");
                            break;
                        }
                        Console.WriteLine("Uninstalling service...");
                        // The /u switch makes the same helper run the uninstall path.
                        ManagedInstallerClass.InstallHelper(new string[] { "/u", Assembly.GetExecutingAssembly().Location });
                        break;
                    
                    case "--start":
                        if (service == null)
                        {
                            Console.WriteLine("Service not installed");
                            break;
                        }
                        if (service.Status != ServiceControllerStatus.Running)
                        {
                            Console.WriteLine("Starting service...");
                            service.Start();
                            // WaitForStatus throws a System.ServiceProcess.TimeoutException if
                            // Running is not reached within one minute, so the success line prints
                            // only after the wait returns.
                            service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(1));
                            Console.WriteLine("Service was started successfully");
                        }
                        else
                        {
                            Console.WriteLine("Service already running!");
                        }
                        break;
                    
                    case "--stop":
                        if (service == null)
                        {
                            Console.WriteLine("Service not installed");
                            break;
                        }
                        // Any state other than Stopped, including Paused or StartPending, leads to
                        // a stop request.
                        if (service.Status != ServiceControllerStatus.Stopped)
                        {
                            Console.WriteLine("Stoping service...");
                            service.Stop();
                            service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMinutes(1));
                            Console.WriteLine("Service was stoped successfully stoped");
                        }
                        else
                        {
                            Console.WriteLine("Service already stopped!");
                        }
                        break;
                    // Creates the same source and log names that WDTService's constructor uses, so
                    // a run with no arguments or unknown arguments prepares the event log ahead of
                    // time.
                    default:
                        //create log
                        if(!EventLog.SourceExists("Service")) { 
                            EventLog.CreateEventSource(
                                "Service", "WDTService2");
                            Console.WriteLine("Create event source!");
                        }
                        break;
                }
            }
            else {
                //Running in service mode
                ServiceBase.Run(new WDTService());
            }
             

        }
        private static bool DetectAdmin()
        {
            // True only if the current token is in the Administrators role; under UAC, a
            // non-elevated administrator session returns false.
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
        private static void StartAsAdmin(string[] arg)
        {
            ProcessStartInfo info = new ProcessStartInfo();
            Console.WriteLine(AppDomain.CurrentDomain.BaseDirectory + "\\WDTService.exe");
            // Relaunches WDTService.exe from the application folder, whatever this process's own
            // file name is, and joins the arguments with single spaces.
            info.FileName = AppDomain.CurrentDomain.BaseDirectory + "\\WDTService.exe";
            info.Arguments = string.Join(" ", arg);
            info.UseShellExecute = true;
            // The runas verb together with UseShellExecute brings up the elevation prompt; this
            // process does not wait for the new one.
            info.Verb = "runas";//Start as administrator
            Process.Start(info);
        }

    }
}
