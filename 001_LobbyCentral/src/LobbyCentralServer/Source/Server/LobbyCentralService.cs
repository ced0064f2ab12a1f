using System;
using System.ServiceProcess;
using System.IO;
using System.Diagnostics;


namespace AppServerService
{
    /// <summary>
    /// Windows service host that creates a LobbyCentralServer on start and records lifecycle events
    /// under the "LobbyCentral Server" source in the Application event log.
    /// </summary>
    public class LobbyCentralService : ServiceBase
    {
        #region public methods
        /// <summary>
        /// Setup Service to installation use
        /// </summary>
        public LobbyCentralService()
        {
            #region Initialize Event Log
            // Create the source, if it does not already exist.
            if (!EventLog.SourceExists("LobbyCentral Server"))
            {
                //An event log source should not be created and immediately used.
                //There is a latency time to enable the source, it should be created
                //prior to executing the application that uses the source.
                EventLog.CreateEventSource("LobbyCentral Server", "Application");
            }

            eventLog1 = new System.Diagnostics.EventLog();
            // This must match the source name registered above, or entries are not written under
            // that source.
            eventLog1.Source = "LobbyCentral Server";
            #endregion

            InitializeComponent();
        }
        #endregion

        #region private methods
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            CanStop = true;
        }

        #endregion

        System.Diagnostics.EventLog eventLog1;
        LobbyCentralServer server;

        protected override void OnStart(string[] args)
        {
            try
            {
                eventLog1.WriteEntry("LobbyCentral Server is starting up");
                string currentDirectory = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);

                server = new LobbyCentralServer();
                if (server.InitializeServer())
                {
                    eventLog1.WriteEntry("Remoting service started.", EventLogEntryType.Information);
                }
                else
                {
                    eventLog1.WriteEntry("Remoting service could not be started.", EventLogEntryType.Error);

                    // Hack :: Instance Unable to Start
                    ServiceController ctl = new ServiceController(this.ServiceName);
                    // A false result from InitializeServer throws nothing, so OnStart would return
                    // normally and the service would stay running; instead it asks the service
                    // control manager to stop this service.
                    ctl.Stop();
                    ctl.Refresh();
                }

                eventLog1.WriteEntry("LobbyCentral Server started");
            }
            catch (Exception ex)
            {
                eventLog1.WriteEntry("Remoting service could not be started.", EventLogEntryType.Error);
                eventLog1.WriteEntry(ex.Message, EventLogEntryType.Error);
                // Rethrowing after logging lets ServiceBase see the exception and treat the start
                // as failed.
                throw;
            }
        }

        protected override void OnStop()
        {
            eventLog1.WriteEntry("Shutting down LobbyCentral Server");
        }
    }
}
