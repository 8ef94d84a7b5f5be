/*
 * Extension methods that control a Windows service through ServiceController. Status reads refresh
 * first. Start and stop do nothing when the service is already in the target state, only wait when
 * it is on the way, and otherwise issue the command and wait up to 30 seconds. A restart is a stop
 * followed by a start. There is also an install check against the local service list and a
 * start-mode lookup through a WMI query. The Async variants run the same blocking calls on a
 * thread-pool task.
 */
using System;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using System.Threading.Tasks;

namespace CosmosProIntegrationDataAgent.Extensions
{
    public static class ServiceControllerExtensions
    {

        #region Extension Methods

        /// <summary>
        /// Waits for a full stop before starting, so a restart can block for up to two 30-second
        /// waits. A wait that times out throws, and the start is then not attempted.
        /// </summary>
        public static void ReIniciar(this ServiceController service)
        {
            service.Parar();
            service.Iniciar();
        }
        /// <summary>
        /// Checks the given name, not the controller's own, with a case-sensitive comparison
        /// against every service on the local machine.
        /// </summary>
        public static bool Instalado(this ServiceController service, string ServiceName)
        {
            service.Refresh();
            return ServiceController.GetServices().Where(s => s.ServiceName == ServiceName).FirstOrDefault() != null;
        }
        /// <summary>
        /// Returns Disabled for a null controller or a null name, and throws InvalidCastException
        /// when the service is not installed. Otherwise it maps the WMI StartMode text of the first
        /// matching row.
        /// </summary>
        public static ServiceStartMode StartMode(this ServiceController service)
        {
            string sMode = "";
            ManagementObjectSearcher wmiService;
            ServiceStartMode mode = ServiceStartMode.Disabled;
            if (service != null && service.ServiceName != null)
            {
                if (service.Instalado(service.ServiceName))
                {




                    // Single quotes in the name are escaped with a backslash for WQL; e.g. a'b
                    // becomes 'a\'b' in the query.
                    wmiService = new ManagementObjectSearcher(string.Format("SELECT StartMode FROM Win32_Service WHERE Name = '{0}'", service.ServiceName.Replace("'", "\\'")));
                    if (wmiService == null)
                    {
                        throw new ArgumentException("Nenhum serviço foi encontrado com esse nome", "ServiceName");
                    }
                    else
                    {
                        using (wmiService)
                        using (ManagementObjectCollection Results = wmiService.Get())
                        foreach (var obj in Results)
                        {
                            sMode = obj.GetPropertyValue("StartMode").ToString();
                            switch (sMode)
                            {
                                // 'Auto' maps to Automatic and 'Manual' to Manual; any other text,
                                // such as 'Disabled' or 'Boot', gives Disabled.
                                case "Auto":
                                    mode = ServiceStartMode.Automatic;
                                    break;
                                case "Manual":
                                    mode = ServiceStartMode.Manual;
                                    break;
                                default:
                                    mode = ServiceStartMode.Disabled;
                                    break;
                            }
                            // Only the first row is read; with no rows, mode stays Disabled.
                            break;
                        }
                    }
                }
                else
                {
                    throw new InvalidCastException("Serviço não Instalado.");
                }
            }
            return mode;
        }
        /// <summary>
        /// Stopped needs nothing and StopPending only waits. Any other state issues Stop and waits
        /// up to 30 seconds for Stopped.
        /// </summary>
        public static void Parar(this ServiceController service)
        {

            switch (service.RefreshedStatus())
            {
                case ServiceControllerStatus.Stopped:
                    break;
                case ServiceControllerStatus.StopPending:
                    service.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 30));
                    break;
                default:
                    service.Stop();
                    service.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 30));
                    break;
            }
        }
        /// <summary>
        /// Running needs nothing and StartPending only waits. Any other state issues Start and
        /// waits up to 30 seconds for Running.
        /// </summary>
        public static void Iniciar(this ServiceController service)
        {
            switch (service.RefreshedStatus())
            {
                case ServiceControllerStatus.Running:
                    break;
                case ServiceControllerStatus.StartPending:
                    service.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 30));
                    break;
                default:
                    service.Start();
                    service.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 30));
                    break;
            }
        }
        /// <summary>
        /// ServiceController caches Status, so Refresh is called first to read the current state.
        /// </summary>
        public static ServiceControllerStatus RefreshedStatus(this ServiceController service)
        {
            service.Refresh();

            return service.Status;
        }

        #region Assincronos
        /// <summary>
        /// Iniciar Serviço de Windows em um thread de processamento para liberar a thread de Controle.
        /// </summary>
        public static Task IniciarAsync(this ServiceController service)
        {
            //create a task that will run the long running operation represented by the lamda expression and start it  
            return Task.Run(() =>
                {
                    // Start the service 
                    service.Iniciar();
                }  // end lambda expression  
            );  // end anonymous Task  

        }
        /// <summary>
        /// Runs the blocking Parar on a thread-pool task; a timeout or a stop failure surfaces when
        /// the task is awaited.
        /// </summary>
        public static Task PararAsync(this ServiceController service)
        {

            return Task.Run(() =>
                {
                    service.Parar();
                }  // end lambda expression 
            );  // end anonymous Task     

        }
        /// <summary>
        /// Same for the restart, which can hold the task through both 30-second waits.
        /// </summary>
        public static Task ReIniciarAsync(this ServiceController service)
        {

            return Task.Run(() =>
                {
                    service.ReIniciar();
                }  // end lambda expression  
            );  // end anonymous Task  

        }
        #endregion
        #endregion

    }
}
