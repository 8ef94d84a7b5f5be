/*
 * Builds a timestamped text log for one run of an integration job and stores it through a tenant
 * database context. The constructor creates the execution record, links it to the job and
 * registers it with the context. Debug only adds lines to the record's text in memory, and Save
 * commits the context. Only lines added before a Save call are included in what that call writes.
 */
using CosmosProDataAccess.Contexts;
using CosmosProDataModel.Entities.Tenant;
using CosmosProIntegrationDataAgent.Extensions;
using System;
using System.Threading.Tasks;

namespace CosmosProIntegrationDataAgent.Services
{
    public class IntegrationDataAgentJobExecutionLogService
    {
        private readonly CosmosProTenantDatabaseContext _CosmosProTenantDatabaseContext;
        private readonly IntegrationDataAgentJob _IntegrationDataAgentJob;
        private IntegrationDataAgentJobExecution _IntegrationDataAgentJobExecution;
        public IntegrationDataAgentJobExecutionLogService(
            CosmosProTenantDatabaseContext cosmosProTenantDatabaseContext,
            IntegrationDataAgentJob integrationDataAgentJob
            )
        {
            _CosmosProTenantDatabaseContext = cosmosProTenantDatabaseContext;
            _IntegrationDataAgentJob = integrationDataAgentJob;
            _IntegrationDataAgentJobExecution = new IntegrationDataAgentJobExecution();
            _IntegrationDataAgentJobExecution.JobId = _IntegrationDataAgentJob.Id;
            _IntegrationDataAgentJobExecution.LogText = string.Empty;
            // The record is only registered with the context here; it is written to the database
            // when Save runs.
            _CosmosProTenantDatabaseContext.Add(_IntegrationDataAgentJobExecution);
        }

        /// <summary>
        /// Adds one line, time and message, to the record's log; nothing is written until Save.
        /// </summary>
        public Task Debug(string Message)
        {
            _IntegrationDataAgentJobExecution.LogText += $"{DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss.fff zzz} - {Message}{Environment.NewLine}";
            return Task.CompletedTask;
        }

        public async Task Save()
        {
            // This commits every pending change in the shared context, not just this log record.
            await _CosmosProTenantDatabaseContext.SaveChangesAsync();
        }
    }
}
