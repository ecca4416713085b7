using System.ServiceProcess;

namespace FASTER.EmailAgent
{
    static class EmailAgentMain
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // ServiceBase.Run blocks until the service stops, and it must be called from the
            // process entry point.
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] { new EmailAgent() };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
