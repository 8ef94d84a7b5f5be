/*
 * Runs the console setup of the integration agent and the install and removal of its Windows
 * service. Config asks before overwriting an agent token already in the registry, then branches on
 * a ConfigTypeOptions menu. The new-agent path takes the host token from the registry, a tenant
 * token the user types and that is checked against the central database, and an agent name that
 * must be unused in that tenant's database. It then saves the agent, writes the agent and tenant
 * tokens to the registry, and installs or starts the service. ServiceIntall and ServiceUnintall
 * relaunch this same executable elevated with 'install' or 'uninstall', and they throw when that
 * run fails. The tenant database context is a field created on each new-agent run, and the name
 * and token lookups read it, so they work only after it has been set.
 */
using CosmosProDataAccess;
using CosmosProDataAccess.Contexts;
using CosmosProDataAccess.Factorys;
using CosmosProDataModel.Entities.Central;
using CosmosProDataModel.Entities.Tenant;
using CosmosProIntegrationDataAgent.ConsoleApp.Enums;
using CosmosProIntegrationDataAgent.Services;
using CosmosProIntegrationDataAgent.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;

namespace CosmosProIntegrationDataAgent.ConsoleApp
{
    public class ConsoleUIConfigImplementation
    {
        private readonly CosmosProCentralDatabaseContext _CosmosProCentralDatabaseContext;
        private readonly WindowsServiceExecutingService _WindowsServiceExecuting;
        private readonly WindowsRegistryConfigService _WindowsRegistryConfigService;
        private readonly CosmosProTenantDatabaseContextFactory _CosmosProTenantDatabaseContextFactory;
        private readonly ValidateCentralTokensUtil _ValidateCentralTokensUtil;
        private readonly string Enter = Environment.NewLine;

        /// <summary>
        /// Assigned in ConfigurarAgenteNovo from the factory and disposed when that method ends.
        /// ValidateAgentName and ValidateAgentToken query it, so they must run between those two
        /// points.
        /// </summary>
        private CosmosProTenantDatabaseContext _CosmosProTenantDatabaseContext;

        public ConsoleUIConfigImplementation(CosmosProCentralDatabaseContext cosmosProCentralDatabaseContext, CosmosProTenantDatabaseContextFactory cosmosProTenantDatabaseContextFactory, WindowsServiceExecutingService windowsServiceExecutingService, WindowsRegistryConfigService windowsRegistryConfigService, ValidateCentralTokensUtil validateCentralTokensUtil)
        {
            _WindowsRegistryConfigService = windowsRegistryConfigService;


            _CosmosProCentralDatabaseContext = cosmosProCentralDatabaseContext;
            _CosmosProTenantDatabaseContextFactory = cosmosProTenantDatabaseContextFactory;
            _WindowsServiceExecuting = windowsServiceExecutingService;
            _ValidateCentralTokensUtil = validateCentralTokensUtil;
        }



        /// <summary>
        /// With no agent token stored, this goes straight to the setup menu without asking about
        /// overwriting.
        /// </summary>
        public void Config()
        {


            #region testando se a configuração já foi feita.
            if (_WindowsRegistryConfigService.TryGetAgentToken(out Guid AgentToken))
            {
                Dictionary<int, string> ChooseChoices = new Dictionary<int, string>();
                ChooseChoices.Add(1, "Sim");
                ChooseChoices.Add(2, "Não");
                //para demonstrar que é um warning escreve em vermelho escuro
                var OriginalColor = Console.ForegroundColor;
                // The helper's own error message saves and restores this color, so the whole
                // overwrite question, options and retry text included, prints in dark red.
                Console.ForegroundColor = ConsoleColor.DarkRed;
                var ChooseResult = ConsoleDialogHelpers.GetUserChoiceInList(ChooseChoices, "Uma configuração foi encontrada, deseja sobrepor a mesma ? (Essa operação é irreversível)");
                Console.ForegroundColor = OriginalColor;
                // Key 2 is 'Não' and leaves the existing configuration as it is; the only other
                // key the helper can return here is 1.
                if (ChooseResult.Key == 2)
                {
                    return;
                }
            }
            #endregion

            // The helper returns only defined members, so the default branch is reached only
            // through Voltar.
            switch (ConsoleDialogHelpers.GetUserChoiceInList<ConfigTypeOptions>("Como que deseja configurar o Agente ?"))
            {
                case ConfigTypeOptions.ConfigurarAgenteNovo:
                    ConfigurarAgenteNovo();
                    break;
                case ConfigTypeOptions.ConfigurarAgentPreCadastrado:
                    ConfigurarAgentePreCadastrado();
                    break;
                case ConfigTypeOptions.Voltar:
                default:
                    break;
            }
        }

        /// <summary>
        /// Order matters: an installed service stops here, and installing with no stored agent
        /// token is refused. Exceptions from the elevated install run or from the start are passed
        /// on to the caller.
        /// </summary>
        public void ServiceIntall()
        {
            if (_WindowsServiceExecuting.CosmosProIntegrationWindowsServiceInstalled())
            {
                ConsoleDialogHelpers.WriteLineColored("Serviço já Instalado nesse Computador.", ConsoleColor.DarkYellow);
                Console.WriteLine("Aperte qualquer tecla para Continuar..");
                Console.ReadKey();
                return;
            }

            //Testar se a configuração já foi realizada.
            if (!_WindowsRegistryConfigService.TryGetAgentToken(out Guid AgentToken))
            {
                ConsoleDialogHelpers.WriteLineColored("Agente não configurado, configure o Agente antes de instalar o serviço.", ConsoleColor.DarkRed);
                Console.WriteLine("Aperte qualquer tecla para Continuar..");
                Console.ReadKey();
                return;
            }

            ConsoleDialogHelpers.WriteLineColored("Aguarde.....", ConsoleColor.DarkBlue);


            try
            {
                // Throws when the elevated run exits with a non-zero code, so the service is not
                // started after a failed install.
                RunCurrentAssembly("install");
            }
            catch (Exception ex)
            {
                throw ex;
            }
            try
            {
                _WindowsServiceExecuting.CosmosProIntegrationWindowsServiceStart();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            Console.Clear();
            ConsoleDialogHelpers.WriteLineColored("Serviço Instalado com Sucesso.", ConsoleColor.DarkGreen);
            Console.WriteLine("Aperte qualquer tecla para Continuar..");
            Console.ReadKey();

        }

        /// <summary>
        /// Stops the service before the uninstall run. A failed stop or a failed uninstall
        /// propagates to the caller.
        /// </summary>
        public void ServiceUnintall()
        {
            if (!_WindowsServiceExecuting.CosmosProIntegrationWindowsServiceInstalled())
            {
                ConsoleDialogHelpers.WriteLineColored("Serviço não Instalado nesse Computador.", ConsoleColor.DarkRed);

                Console.WriteLine("Aperte qualquer tecla para Continuar..");
                Console.ReadKey();
                return;
            }
            try
            {
                _WindowsServiceExecuting.CosmosProIntegrationWindowsServiceStop();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            ConsoleDialogHelpers.WriteLineColored("Aguarde.....", ConsoleColor.DarkBlue);

            try
            {
                RunCurrentAssembly("uninstall");
            }
            catch (Exception ex)
            {
                throw ex;
            }



            Console.Clear();
            ConsoleDialogHelpers.WriteLineColored("Serviço removido com Sucesso.", ConsoleColor.DarkGreen);

            Console.WriteLine("Aperte qualquer tecla para Continuar..");
            Console.WriteLine("");
            Console.ReadKey();
        }





        /// <summary>
        /// Every early return leaves the registry untouched, because tokens are written only after
        /// the new agent has been saved.
        /// </summary>
        private void ConfigurarAgenteNovo()
        {
            #region Verificação do Token do Host;

            //Verificando se o computador que esse agente esta rodando tem as credenciais necessárias para esse processo.

            if (!_WindowsRegistryConfigService.TryGetHostToken(out Guid HostToken))
            {
                // Without a host token in the registry, nothing is asked of the user.
                Console.WriteLine("Token do Host Invalido, a Operação não pode ser realizada.");
                Console.ReadKey();
                return;
            }


            #endregion

            #region Token do Inquilino informado pelo cliente.
            //Recebendo o token do cosmos pro da empresa informado pelo cliente.

            if (ConsoleDialogHelpers.GetUserTypedInput<Guid>("Digite o Token que Identifica a empresa no Portal Cosmos Pro:", out Guid TenantToken))
            {
                //O Usuário desistiu da operação.
                return;
            }
            #endregion

            #region Validação do Token do Inquilino.
            /*
             * Validar o token informado pelo cliente para saber se existe dentro da database central do Cosmos Pro.
             * */

            Tenant tenant;
            // Set from the tuple the central token check returns; tenant is used afterwards only
            // when this is true.
            bool TenantTokenIsValid = false;
            // .Result blocks until the async check finishes, and a failure arrives wrapped in an
            // AggregateException, which the general catch below handles.
            try
            {
                (TenantTokenIsValid, tenant) = _ValidateCentralTokensUtil.ValidateCosmosTenantToken(TenantToken).Result;
            }
            catch (Exception ex)
            {
                string logMessage = "Erro ao validar Token do Inquilino do portal Cosmos Pro.";
                Serilog.Log.Logger.Error(ex, logMessage);

                ConsoleDialogHelpers.WriteLineColored(logMessage + ".", ConsoleColor.DarkRed);
                return;
            }

            if (!TenantTokenIsValid)
            {
                Console.WriteLine("Token Inexistente ou vencido.");
                return;
            }
            #endregion

            string AgentName;
            // True means ESC was pressed, as with the tenant token prompt.
            if (ConsoleDialogHelpers.GetUserTypedInput<string>("Digite um Nome para o Agente:", out AgentName))
            {
                //O Usuário desistiu da operação.
                return;
            }

            //Tornar possível operações na database do Tenant.
            _CosmosProTenantDatabaseContext = _CosmosProTenantDatabaseContextFactory.Create(tenant);
            // Released when this setup ends, whichever way it ends.
            using var TenantDatabaseContext = _CosmosProTenantDatabaseContext;

            #region Testar se a solicitação de Agente pode ser atendida.

            //Testando validez do nome do Agente.
            if (!ValidateAgentName(AgentName))
            {
                //O nome já esta sendo utilizado.
                Console.WriteLine("Agente com nome " + AgentName + " já cadastrado anteriormente.");
                // This return, like every later one, still disposes the tenant context through the
                // using declaration.
                return;
            }

            #endregion

            #region O Nome do agente é válido.

            //Criando o Registro na database do Agente a ser inserido:
            IntegrationDataAgent IntegrationDataAgent = new IntegrationDataAgent { Description = $"Modificar Posteriormente", Name = AgentName, HostToken = HostToken };

            //Adicionando a Configuração a database.
            _CosmosProTenantDatabaseContext.Add(IntegrationDataAgent);

            // Add only stages the agent; nothing reaches the database until this call succeeds.
            try
            {
                //Salvando com o scopo da aplicação.
                _CosmosProTenantDatabaseContext.SaveChanges();
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "Erro ao Salvar configuração de novo Agente.");
                ConsoleDialogHelpers.WriteLineColored("Erro ao Cadastrar novo Agente.", ConsoleColor.DarkRed);
                return;
            }


            // Token is not assigned in this method, so the registry receives whatever value the
            // entity holds after SaveChanges.
            var AgentToken = IntegrationDataAgent.Token;

            //Registrar em chave no computador da Agent Token e do Tenent Token
            _WindowsRegistryConfigService.SetAgentToken(AgentToken);
            // These registry writes come before the install below, which refuses to run while no
            // agent token is stored.
            _WindowsRegistryConfigService.SetTenantToken(TenantToken);

            Console.WriteLine($"Agente com nome {AgentName} e token {TenantToken} registrado com sucesso na Empresa de Id = {tenant.EMPRESA} do portal Cosmos Pro.");

            // ServiceIntall also starts the service. Its exceptions, including a failed elevated
            // run, are logged and end the setup here.
            if (!_WindowsServiceExecuting.CosmosProIntegrationWindowsServiceInstalled())
            {
                ConsoleDialogHelpers.WriteLineColored("Instalando o Serviço Cosmos Integration Data Agent.", ConsoleColor.DarkBlue);
                try
                {
                    ServiceIntall();
                }
                catch (Exception ex)
                {
                    Serilog.Log.Logger.Error(ex, "Erro ao Instalar Windows Service do Agente.");
                    ConsoleDialogHelpers.WriteLineColored($"Erro ao Instalar Windows Service do Agente.({ex.Message})", ConsoleColor.DarkRed);

                    return;
                }
            }//fim Testando se o serviço esta instalado.
            // Covers a service that was already installed but is stopped; after a fresh install,
            // ServiceIntall has already started it.
            if (_WindowsServiceExecuting.CosmosProintegrationDataAgentWindowsServiceStatus() == ServiceControllerStatus.Stopped)
            {
                try
                {
                    _WindowsServiceExecuting.CosmosProIntegrationWindowsServiceStart();
                }
                catch (Exception ex)
                {
                    string logMessage = "Erro ao Iniciar Serviço de Integraçao.";
                    Serilog.Log.Logger.Error(ex, logMessage);
                    ConsoleDialogHelpers.WriteLineColored(logMessage+$".({ex.Message})", ConsoleColor.DarkRed);
                    return;
                }
            }//fim Iniciar serviço caso esteja parado
            // Pauses so the success message stays on screen.
            Console.ReadKey();

            #endregion


        }

        /// <summary>
        /// Shows a message and waits for a key; this path performs no setup.
        /// </summary>
        private void ConfigurarAgentePreCadastrado()
        {
            Console.WriteLine("Procedimento ainda não Implementado");
            Console.ReadKey();




        }

        /// <summary>
        /// Returns true only when no agent in the tenant database has exactly this name. A failed
        /// query is logged and also returns false, so the caller reports it as a name already in
        /// use.
        /// </summary>
        private bool ValidateAgentName(string RequestedAgentName)
        {
            IntegrationDataAgent integrationDataAgent;

            try
            {

                integrationDataAgent = _CosmosProTenantDatabaseContext.IntegrationDataAgents.Where(a => a.Name == RequestedAgentName).FirstOrDefault();

            }
            catch (Exception ex)
            {
                string logMessage = "Erro ao validar nome Sugerido para o Agente.";
                Serilog.Log.Logger.Error(ex, logMessage);
                ConsoleDialogHelpers.WriteLineColored(logMessage + ".", ConsoleColor.DarkRed);
                return false;
            }

            return integrationDataAgent == null;
        }

        /// <summary>
        /// Looks up an agent by token in the tenant context and returns whether it exists.
        /// AgentName receives its name, or null when there is no such agent.
        /// </summary>
        private bool ValidateAgentToken(Guid AgentToken, out string AgentName)
        {
            AgentName = null;
            IntegrationDataAgent integrationDataAgent = _CosmosProTenantDatabaseContext.IntegrationDataAgents.Where(a => a.Token == AgentToken).FirstOrDefault();
            if (integrationDataAgent != null)
            {
                AgentName = integrationDataAgent.Name;
            }


            return integrationDataAgent != null;


        }

        /// <summary>
        /// Starts this same executable with the given arguments through the shell with the "runas"
        /// verb so it runs elevated, blocks until that process exits and throws when it fails.
        /// </summary>
        private void RunCurrentAssembly(string Args)
        {

            // Path of this executable, so the elevated child runs the same program with a
            // different argument.
            string procesFileName = Process.GetCurrentProcess().MainModule.FileName;
            string workingDirectory = Path.GetDirectoryName(procesFileName);

            var startInfo = new ProcessStartInfo();
            // The runas verb takes effect only through the shell, so shell execution must stay on.
            startInfo.UseShellExecute = true;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;

            startInfo.WorkingDirectory = workingDirectory;
            startInfo.FileName = procesFileName;

            startInfo.Arguments = Args;
            startInfo.Verb = "runas";
            using var p = Process.Start(startInfo);
            // Blocks the console until the elevated run ends; e.g. an exit code of 1 after
            // 'install' is logged and thrown with the argument and the code in the message.
            p.WaitForExit();
            var exitCode = p.ExitCode;
            if (exitCode != 0)
            {
                string message = $"A execução do Agente com '{Args}' terminou com código {exitCode}.";
                Serilog.Log.Logger.Error(message);
                throw new Exception(message);
            }
        }


    }






}
