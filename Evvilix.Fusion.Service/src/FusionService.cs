/*
 * Hosts the Fusion server as a Windows service with a fixed name and automatic event logging.
 * Service start initializes the server through FusionContext, and service stop shuts it down.
 */
using System.ServiceProcess;
using Evvilix.Fusion.Server;

namespace Evvilix.Fusion.Service
{
    public class FusionService : ServiceBase
    {
        public FusionService()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            ServiceName = "Evvilix Fusion Service";
            EventLog.Source = "Evvilix.Fusion.Service";
            AutoLog = true;
        }

        protected override void OnStart(string[] args)
        {
            FusionContext.InitFusionServer();
        }

        protected override void OnStop()
        {
            FusionContext.StopFusionServer();
        }
    }
}
