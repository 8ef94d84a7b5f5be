/*
 * Runs the integration agent in one of three ways, chosen by how the process was started and by
 * its first argument. Under the service manager it builds the host and runs the Quartz scheduler
 * until the service stops. With install or uninstall it calls sc.exe and returns that tool's exit
 * code. Otherwise it builds the same host without starting it and drives a console menu from one
 * scope of it. Logging goes to the console and to a daily file under the program folder, and it is
 * flushed on every way out.
 */
using CosmosProDataAccess.Contexts;
using CosmosProDataAccess.Factorys;
using CosmosProIntegrationDataAgent.ConsoleApp;
using CosmosProIntegrationDataAgent.ConsoleApp.Enums;
using CosmosProIntegrationDataAgent.Jobs;
using CosmosProIntegrationDataAgent.Services;
using CosmosProIntegrationDataAgent.Utils;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;
using Quartz;
using RelationalDbDataAccess;
using Serilog;
using System;
using System.Diagnostics;
using System.IO;

namespace CosmosProIntegrationDataAgent
{
    /// <summary>
    /// Started by the service manager it runs the scheduler; with "install" or "uninstall" it
    /// registers or removes the service; otherwise it shows the setup menu.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The logger is set before anything else, so a failure while building the host is also
            // logged. The file path is built from the program folder rather than the working
            // directory, so the log lands in the same place whether the service manager or a
            // console starts the program. The daily interval adds the date to the name before
            // .log.
            Log.Logger = new LoggerConfiguration()
                .WriteTo.Console()
                .WriteTo.File(Path.Combine(AppContext.BaseDirectory, "logs", "CosmosProIntegrationDataAgent-.log"), rollingInterval: RollingInterval.Day)
                .CreateLogger();

            try
            {
                if (WindowsServiceHelpers.IsWindowsService())
                {
                    // Run blocks until the service manager stops the service, and only then is 0
                    // returned.
                    BuildHost(args).Run();
                    return 0;
                }

                // Only the first argument is read. No argument at all and any other word both lead
                // to the menu, and the match is case sensitive, so "Install" also opens the menu.
                switch (args.Length > 0 ? args[0] : null)
                {
                    case "install":
                        // Each sc.exe option name ending in = is passed as its own argument,
                        // followed by its value. The service points at the running executable and
                        // starts automatically with Windows.
                        return RunServiceControl("create", WindowsServiceExecutingService.ServiceName,
                            "binPath=", $"\"{Environment.ProcessPath}\"", "start=", "auto",
                            "DisplayName=", WindowsServiceExecutingService.ServiceDisplayName);
                    case "uninstall":
                        return RunServiceControl("delete", WindowsServiceExecutingService.ServiceName);
                    default:
                        // The host is built only so the menu can resolve the registered services.
                        // It is never started, so the scheduler does not run here, and disposing
                        // it releases the container.
                        using (IHost AgentHost = BuildHost(args))
                        {
                            RunSetupMenu(AgentHost);
                        }
                        return 0;
                }
            }
            catch (Exception ex)
            {
                // Exit code 1 tells the caller, whether the service manager or a script, that the
                // agent failed.
                Log.Logger.Fatal(ex, "Erro ao executar o Agente de Integração.");
                return 1;
            }
            finally
            {
                // This runs on every path, including the returns inside try, so buffered lines
                // reach the file before the process ends.
                Log.CloseAndFlush();
            }
        }

        /// <summary>
        /// Composes the agent: contexts, factories, services and the scheduler, where the
        /// schedule manager fires at start and then every minute.
        /// </summary>
        public static IHost BuildHost(string[] args)
        {
            return Host.CreateDefaultBuilder(args)
                .UseContentRoot(AppContext.BaseDirectory)
                .UseWindowsService(options => options.ServiceName = WindowsServiceExecutingService.ServiceName)
                .ConfigureServices((context, services) =>
                {
                    services.AddDbContext<CosmosProCentralDatabaseContext>(options => options
                        .UseLazyLoadingProxies()
                        .UseSqlServer(context.Configuration.GetConnectionString("CosmosProCentral")));
                    // AddDbContext registers the central context as scoped, and these services are
                    // scoped too, so everything resolved from one scope shares one context
                    // instance.
                    services.AddScoped<SqlServerConnectionTenantFactory>();
                    services.AddScoped<CosmosProTenantDatabaseContextFactory>();
                    services.AddScoped<SqlServerSmoServerFactory>();
                    services.AddScoped<RelationalDbProviderFactory>();
                    services.AddScoped<WindowsRegistryConfigService>();
                    services.AddScoped<WindowsServiceExecutingService>();
                    services.AddScoped<ValidateCentralTokensUtil>();
                    services.AddScoped<ConsoleUIConfigImplementation>();

                    // The job fires once as soon as the scheduler starts, then every minute for as
                    // long as the host runs.
                    services.AddQuartz(quartz => quartz.ScheduleJob<ManageIntegrationDataSchedulersJob>(trigger => trigger
                        .StartNow()
                        .WithSimpleSchedule(schedule => schedule.WithIntervalInMinutes(1).RepeatForever())));
                    // On stop, the hosted service waits for running jobs to finish before the host
                    // shuts down, so a job in progress is not cut off.
                    services.AddQuartzHostedService(options => options.WaitForJobsToComplete = true);
                    // The running scheduler, which the schedule manager adds the integrations to.
                    services.AddSingleton(provider => provider.GetRequiredService<ISchedulerFactory>().GetScheduler().GetAwaiter().GetResult());
                })
                .Build();
        }

        #region PRIVATE METHODS
            /// <summary>
            /// One scope serves the whole menu session, so every option works with the same service
            /// instances and the same central context until the user leaves.
            /// </summary>
            private static void RunSetupMenu(IHost AgentHost)
            {
                using IServiceScope Scope = AgentHost.Services.CreateScope();
                var ConsoleUI = Scope.ServiceProvider.GetRequiredService<ConsoleUIConfigImplementation>();

                ConfigStartMenuOptions Option;
                // The loop ends only on Sair. Each pass shows the list again, so an option can be
                // chosen any number of times.
                while ((Option = ConsoleDialogHelpers.GetUserChoiceInList<ConfigStartMenuOptions>()) != ConfigStartMenuOptions.Sair)
                {
                    try
                    {
                        switch (Option)
                        {
                            case ConfigStartMenuOptions.Configurar:
                                ConsoleUI.Config();
                                break;
                            case ConfigStartMenuOptions.InstalarServico:
                                ConsoleUI.ServiceIntall();
                                break;
                            case ConfigStartMenuOptions.RemoverServico:
                                ConsoleUI.ServiceUnintall();
                                break;
                            // Any other menu value lands here. Waiting for a key keeps the message
                            // on screen before the list is shown again.
                            default:
                                Console.WriteLine("Procedimento ainda não Implementado");
                                Console.ReadKey();
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An error in one option is logged and shown in red, but it does not end
                        // the menu, which is offered again.
                        string message = $"Erro ao executar a opção {Option}.";
                        Log.Logger.Error(ex, message);
                        ConsoleDialogHelpers.WriteLineColored($"{message}({ex.Message})", ConsoleColor.DarkRed);
                    }
                }
            }

            /// <summary>
            /// Runs the service manager's sc.exe with these arguments and gives its exit code.
            /// </summary>
            private static int RunServiceControl(params string[] Arguments)
            {
                // With UseShellExecute false, sc.exe is started directly and writes to this
                // console, and its exit code can be read.
                var startInfo = new ProcessStartInfo("sc.exe", Arguments) { UseShellExecute = false };

                using var process = Process.Start(startInfo);
                // This blocks until sc.exe ends. Its exit code, 0 on success and non-zero
                // otherwise, becomes the program's own exit code.
                process.WaitForExit();
                Log.Logger.Information("sc.exe {Command} terminou com código {ExitCode}.", Arguments[0], process.ExitCode);
                return process.ExitCode;
            }
        #endregion
    }
}
