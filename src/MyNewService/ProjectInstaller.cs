/*
 * Installer that the install helper finds through RunInstaller(true). It registers the WDTService
 * service to run as LocalSystem, so no password is needed, with a delayed automatic start, and it
 * starts the service right after installation instead of waiting for the next boot.
 */
using System.Collections.Generic;

using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;


namespace MyNewService
{
    [RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        private System.ComponentModel.IContainer components = null;
        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller serviceInstaller1;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        private void ServiceProcessInstaller1_AfterInstall(object sender, InstallEventArgs e)
        {

        }

        private void ServiceInstaller1_AfterInstall(object sender, InstallEventArgs e)
        {
            // Uses the ServiceName set in InitializeComponent, which must match the name Program
            // looks up; Start only sends the request and does not wait for the Running state.
            using (var controller = new ServiceController(serviceInstaller1.ServiceName))
            {
                controller.Start();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new ServiceProcessInstaller();
            this.serviceInstaller1 = new ServiceInstaller();
            //
            // serviceProcessInstaller1
            //
            this.serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            this.serviceProcessInstaller1.AfterInstall += new InstallEventHandler(this.ServiceProcessInstaller1_AfterInstall);
            //
            // serviceInstaller1
            //
            this.serviceInstaller1.DelayedAutoStart = true;
            this.serviceInstaller1.Description = "Monitors the built-in watchdog timer";
            this.serviceInstaller1.DisplayName = "WDTService";
            this.serviceInstaller1.ServiceName = "WDTService";
            this.serviceInstaller1.StartType = ServiceStartMode.Automatic;
            this.serviceInstaller1.AfterInstall += new InstallEventHandler(this.ServiceInstaller1_AfterInstall);
            //
            // ProjectInstaller
            //
            this.Installers.AddRange(new Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller1});
        }

        #endregion
    }
}
