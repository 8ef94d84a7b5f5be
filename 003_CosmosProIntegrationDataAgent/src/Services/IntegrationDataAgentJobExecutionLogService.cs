using CosmosProDataAccess.Contexts;
using CosmosProDataModel.Entities.Tenant;
using CosmosProIntegrationDataAgent.Extensions;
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
            // Each service instance creates exactly one execution record for its job, so build one
            // service per run.
            _IntegrationDataAgentJobExecution = new IntegrationDataAgentJobExecution();
            // Links the record to its job by id only, so the job entity must already have its Id
            // set.
            _IntegrationDataAgentJobExecution.JobId = _IntegrationDataAgentJob.Id;
            // Only tracks the record; nothing reaches the database until the context saves
            // changes.
            _CosmosProTenantDatabaseContext.Add(_IntegrationDataAgentJobExecution);
        }

        public async Task Debug(string Message) { }

        public async Task Save() { }
    }
}
