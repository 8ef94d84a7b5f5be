/*
 * Keeps the Quartz scheduler's set of integration jobs in step with this agent's active job
 * definitions in the tenant database. Each pass reads the tenant, host and agent tokens from local
 * registry configuration, validates them, and loads the active definitions into ActiveAgentJobs.
 * AddNewestInterations then schedules new jobs and rebuilds changed ones. RemoveOldIntegrationJobs
 * deletes scheduled jobs that no longer match a definition by id and name. The agent's version and
 * sign-of-life time are saved last. Missing local tokens or a rejected agent or host token clear
 * the whole integration group, while errors validating the tenant token leave the schedules in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CosmosProDataAccess.Contexts;
using CosmosProDataAccess.Factorys;
using CosmosProDataModel.Entities.Central;
using CosmosProDataModel.Entities.Tenant;
using CosmosProIntegrationDataAgent.Services;
using CosmosProIntegrationDataAgent.Utils;
using Quartz;
using Quartz.Impl.Matchers;
using Serilog;

namespace CosmosProIntegrationDataAgent.Jobs
{
    [DisallowConcurrentExecution]

    public class ManageIntegrationDataSchedulersJob : IJob
    {
        /// <summary>
        /// Both removal methods match groups with GroupContains, so any group whose name contains
        /// this text is included.
        /// </summary>
        private const string IntegrationsDataJobsGrupName = "1 - Cosmos Pro Integration Data Job's";

        private readonly IScheduler _DefautScheduler;
        private readonly WindowsRegistryConfigService _WindowsRegistryConfigService;
        private readonly CosmosProTenantDatabaseContextFactory _CosmosProTenantDatabaseContextFactory;
        private readonly ValidateCentralTokensUtil _ValidateCentralTokensUtil;
        private ValidateTenantTokensUtil _ValidateTenantTokensUtil;
        private CosmosProTenantDatabaseContext _CosmosProTenantDatabaseContext;
        /// <summary>
        /// Filled once per pass and read by both AddNewestInterations and RemoveOldIntegrationJobs,
        /// so it must be loaded before either runs.
        /// </summary>
        private List<IntegrationDataAgentJob> ActiveAgentJobs = new List<IntegrationDataAgentJob>();

        public ManageIntegrationDataSchedulersJob(
            IScheduler scheduler,
            WindowsRegistryConfigService windowsRegistryConfigService,
            CosmosProTenantDatabaseContextFactory cosmosProTenantDatabaseContextFactory,
            ValidateCentralTokensUtil validateCentralTokensUtil)
        {
            _ValidateCentralTokensUtil = validateCentralTokensUtil;
            _CosmosProTenantDatabaseContextFactory = cosmosProTenantDatabaseContextFactory;
            _WindowsRegistryConfigService = windowsRegistryConfigService;
            _DefautScheduler = scheduler;
        }

        public async Task Execute(IJobExecutionContext context)
        {
            string message;

            if (!_WindowsRegistryConfigService.TryGeTenantToken(out var TenantToken))
            {
                message = "Agente não Configurado(Tenant)";
                Log.Logger.Warning(message);
                // The integration schedules are cleared before throwing, so no integration keeps
                // firing while the agent is unconfigured.
                await RemoveAllIntegrationJobs();
                throw new JobExecutionException(message);
            }

            if (!_WindowsRegistryConfigService.TryGetHostToken(out var HostToken))
            {
                message = "Agente não Configurado(HostToken)";
                Log.Logger.Warning(message);
                await RemoveAllIntegrationJobs();
                throw new JobExecutionException(message);
            }

            if (!_WindowsRegistryConfigService.TryGetAgentToken(out var AgentToken))
            {
                message = "Agente não Configurado(AgentToken)";
                Log.Logger.Warning(message);
                await RemoveAllIntegrationJobs();
                throw new JobExecutionException(message);
            }

            (bool TenantIsValid, Tenant Tenant) ValidateCosmosInquilinoTokenResult;

            try
            {
                ValidateCosmosInquilinoTokenResult = await _ValidateCentralTokensUtil.ValidateCosmosTenantToken(TenantToken);
            }
            catch (Exception ex)
            {
                message = "Erro ao Validar Token do Inquilino no Servidor Cosmos Pro.";
                Log.Logger.Error(ex, message);
                throw new JobExecutionException(message, ex);
            }
            if (!ValidateCosmosInquilinoTokenResult.TenantIsValid)
            {
                message = "Token do Inquilino Inválido ou Inexistente no Servidor Cosmos Pro.";
                Log.Logger.Error(message);
                throw new JobExecutionException(message);
            }

            var Tenant = ValidateCosmosInquilinoTokenResult.Tenant;
            _CosmosProTenantDatabaseContext = _CosmosProTenantDatabaseContextFactory.Create(Tenant);
            // Released when the pass ends, whether it ends in an exception or not.
            using var TenantDatabaseContext = _CosmosProTenantDatabaseContext;
            _ValidateTenantTokensUtil = new(_CosmosProTenantDatabaseContext);

            (bool isTokensValid, IntegrationDataAgent IntegrationDataAgent) ValidateCosmosAgentTokenResult;

            try
            {
                ValidateCosmosAgentTokenResult = await _ValidateTenantTokensUtil.ValidateCosmosAgentToken(AgentToken, HostToken);
            }
            catch (Exception ex)
            {
                message = "Erro ao tentar validar Token do Agente no Servidor Cosmos Pro.";
                Log.Logger.Error(ex, message);
                throw new JobExecutionException(message, ex);
            }

            if (!ValidateCosmosAgentTokenResult.isTokensValid)
            {
                message = "Token do Agente ou do Host Inválido ou Inexistente no Servidor Cosmos Pro.";
                Log.Logger.Error(message);
                await RemoveAllIntegrationJobs();
                throw new JobExecutionException(message);
            }

            // Only definitions with Active set to true are kept. A deactivated definition drops
            // out of this list and its schedule is then deleted by RemoveOldIntegrationJobs.
            ActiveAgentJobs = _CosmosProTenantDatabaseContext.IntegrationDataAgentJobs
                .Where(j => j.IntegrationDataAgent.Token == AgentToken && j.Active == true)
                .ToList();

            try
            {
                await AddNewestInterations();
            }
            catch (Exception ex)
            {
                message = "Erro ao Agendar Jobs do Agente.";
                Log.Logger.Error(ex, message);
                throw new JobExecutionException(message, ex);
            }

            try
            {
                // Runs after AddNewestInterations so that a renamed job already has its new entry
                // before its old one is deleted.
                await RemoveOldIntegrationJobs();
            }
            catch (Exception ex)
            {
                message = "Erro ao remover Agendas de Jobs do Agente.";
                Log.Logger.Error(ex, message);
                throw new JobExecutionException(message, ex);
            }

            // The version is that of the running executable. It is stored with the current local
            // time as the agent's sign of life.
            var VersaoDoExecutavel = Assembly.GetExecutingAssembly().GetName().Version;

            ValidateCosmosAgentTokenResult.IntegrationDataAgent.AgentVersionLastSignOfLife = VersaoDoExecutavel.ToString();
            ValidateCosmosAgentTokenResult.IntegrationDataAgent.TimeLastSignOfLife = DateTimeOffset.Now;

            try
            {
                await _CosmosProTenantDatabaseContext.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                message = "Erro atualizar Sinais Vitais no Servidor Cosmos Pro.";
                Log.Logger.Error(ex, message);
                throw new JobExecutionException(message, ex);
            }
        }

        #region IntegrationJobs

        /// <summary>
        /// Each definition is keyed by its Name inside the fixed group. A missing key is scheduled
        /// fresh. An existing key is deleted and rebuilt only when its stored row version differs
        /// from the definition's, so cron, description and job data changes take effect.
        /// </summary>
        private async Task AddNewestInterations()
        {
            foreach (var JobDefinitionOnServer in ActiveAgentJobs)
            {
                var JobNameOnRegistry = JobDefinitionOnServer.Name;

                var NewjobKey = new JobKey(JobNameOnRegistry, IntegrationsDataJobsGrupName);

                if (!await _DefautScheduler.CheckExists(NewjobKey))
                {
                    var trigCronJob = CreateNewJobWithCronTrigger(JobDefinitionOnServer, NewjobKey);

                    try
                    {
                        // A renamed job's trigger has the key of its old entry's trigger, so it is
                        // taken over here; RemoveOldIntegrationJobs then deletes the old entry.
                        await _DefautScheduler.ScheduleJob(trigCronJob.Item2, new[] { trigCronJob.Item1 }, true);
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                }
                else
                {
                    var JobDetailOnJobKey = await _DefautScheduler.GetJobDetail(NewjobKey);
                    var InjobRowVersion = (byte[])JobDetailOnJobKey.JobDataMap["JobRowVersion"];

                    // Only the first 8 bytes of each array are compared, read as Int64. Arrays
                    // shorter than 8 bytes make BitConverter throw, and that error surfaces as a
                    // scheduling failure.
                    if (BitConverter.ToInt64(JobDefinitionOnServer.RowVersion, 0) != BitConverter.ToInt64(InjobRowVersion, 0))
                    {
                        // DeleteJob also removes the job's triggers. This is why the rebuilt
                        // trigger can be scheduled below without replace even when its key is
                        // unchanged.
                        await _DefautScheduler.DeleteJob(NewjobKey);

                        (ITrigger, IJobDetail) trigCronJob = CreateNewJobWithCronTrigger(JobDefinitionOnServer, NewjobKey);
                        try
                        {
                            await _DefautScheduler.ScheduleJob(trigCronJob.Item2, trigCronJob.Item1);
                        }
                        catch (Exception e)
                        {
                            throw e;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Schedules are removed by comparing the JobId stored in the job data and the job name. A
        /// renamed job is added under its new name first and its old entry is deleted here.
        /// </summary>
        private async Task RemoveOldIntegrationJobs()
        {
            var groupMacher = GroupMatcher<JobKey>.GroupContains(IntegrationsDataJobsGrupName);
            var JobKeysInGeral = await _DefautScheduler.GetJobKeys(groupMacher);

            foreach (var jobKey in JobKeysInGeral)
            {
                var jobDifinition = await _DefautScheduler.GetJobDetail(jobKey);
                // The JobId is the value CreateNewJobWithCronTrigger stored, and
                // ExecuteDataIntegrationJob reads the same value.
                var IntegrationJobId = jobDifinition.JobDataMap.GetInt("JobId");

                // Both id and name must match an active definition. For example, if definition 7
                // is renamed from "A" to "B", key "B" is added first, and key "A" still holds
                // JobId 7 but its name differs, so "A" is deleted.
                var MatchingActiveJob = ActiveAgentJobs.FirstOrDefault(c => c.Id == IntegrationJobId && c.Name == jobKey.Name);

                if (MatchingActiveJob == null)
                {
                    await _DefautScheduler.DeleteJob(jobKey);
                }
            }
        }

        /// <summary>
        /// Builds a durable job, which stays stored even without triggers. Its data holds JobId for
        /// the integration run and RowVersion for later change checks. The trigger is named from
        /// the id and the cron text, so id 7 with cron "0 0 * * * ?" gives "7 - ('0 0 * * * ?')",
        /// and a cron change produces a new trigger key. CronSchedule must be a valid Quartz cron
        /// expression.
        /// </summary>
        private (ITrigger, IJobDetail) CreateNewJobWithCronTrigger(IntegrationDataAgentJob JobDefinitionOnServer, JobKey jobKey)
        {
            var job = JobBuilder.Create<ExecuteDataIntegrationJob>()
               .WithIdentity(jobKey)
               .WithDescription(JobDefinitionOnServer.Description)
               .StoreDurably()
               .UsingJobData("JobId", JobDefinitionOnServer.Id)
               .Build();

            job.JobDataMap["JobRowVersion"] = JobDefinitionOnServer.RowVersion;

            var trigCronJob = TriggerBuilder.Create()
                .WithIdentity($"{JobDefinitionOnServer.Id} - ('{JobDefinitionOnServer.CronSchedule}')")
                .UsingJobData("CronSchedule", JobDefinitionOnServer.CronSchedule)
                .WithCronSchedule(JobDefinitionOnServer.CronSchedule)
                .Build();

            return (trigCronJob, job);
        }

        /// <summary>
        /// Deletes every job, with its triggers, in each group matched by the integration group
        /// name. It is used whenever the agent's local configuration or its agent or host token is
        /// rejected.
        /// </summary>
        private async Task RemoveAllIntegrationJobs()
        {
            var groupMacher = GroupMatcher<JobKey>.GroupContains(IntegrationsDataJobsGrupName);
            var AgentJobSetToRemove = await _DefautScheduler.GetJobKeys(groupMacher);
            await _DefautScheduler.DeleteJobs(AgentJobSetToRemove);
        }

        #endregion IntegrationJobs
    }
}
