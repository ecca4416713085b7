/*
 * Registers the agent with installer tooling. The process installer runs it under the LocalSystem
 * account, and the service installer names it EmailAgent with automatic start.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace FASTER.EmailAgent
{
    /// <summary>
    /// RunInstaller(true) lets installation tools such as InstallUtil find this class and run its
    /// installers.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components;
        private ServiceInstaller EmailAgentServiceInstaller;
        private ServiceProcessInstaller EmailAgentServiceProcessInstaller;
        public ProjectInstaller()
        {
            InitializeComponent();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.EmailAgentServiceProcessInstaller = new ServiceProcessInstaller();
            this.EmailAgentServiceInstaller = new ServiceInstaller();

            // 
            // EmailAgentServiceProcessInstaller
            // 
            this.EmailAgentServiceProcessInstaller.Account = ServiceAccount.LocalSystem;
            this.EmailAgentServiceProcessInstaller.Password = null;
            this.EmailAgentServiceProcessInstaller.Username = null;

            // 
            // EmailAgentServiceInstaller
            // 
            this.EmailAgentServiceInstaller.ServiceName = "EmailAgent";
            this.EmailAgentServiceInstaller.StartType = ServiceStartMode.Automatic;

            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new Installer[] {
               this.EmailAgentServiceProcessInstaller,
               this.EmailAgentServiceInstaller});
        }

        #endregion
    }
}
