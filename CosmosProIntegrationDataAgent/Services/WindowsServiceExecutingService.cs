using CosmosProIntegrationDataAgent.Extensions;
using System.ServiceProcess;

namespace CosmosProIntegrationDataAgent.Services
{
    /// <summary>
    /// The agent's own Windows service, reached through the service manager.
    /// </summary>
    public class WindowsServiceExecutingService
    {
        /// <summary>
        /// The name the service is installed under; the program's install verb uses it too.
        /// </summary>
        public const string ServiceName = "CosmosProIntegrationDataAgent";
        public const string ServiceDisplayName = "Cosmos Integration Data Agent";

        #region PUBLIC METHODS
            public bool CosmosProIntegrationWindowsServiceInstalled()
            {
                using var Service = new ServiceController(ServiceName);
                return Service.Instalado(ServiceName);
            }

            public void CosmosProIntegrationWindowsServiceStart()
            {
                using var Service = new ServiceController(ServiceName);
                Service.Iniciar();
            }

            public void CosmosProIntegrationWindowsServiceStop()
            {
                using var Service = new ServiceController(ServiceName);
                Service.Parar();
            }

            public ServiceControllerStatus CosmosProintegrationDataAgentWindowsServiceStatus()
            {
                using var Service = new ServiceController(ServiceName);
                return Service.RefreshedStatus();
            }
        #endregion
    }
}
