/*
 * Keeps the tenant database context factory it receives through its constructor in a private
 * read-only field; the class has no other members.
 */
using CosmosProDataAccess.Factorys;
using CosmosProIntegrationDataAgent.Services;

namespace CosmosProIntegrationDataAgent.Factorys
{
    public class IntegrationDataAgentJobExecutionLoggerFactory
    {
        private readonly CosmosProTenantDatabaseContextFactory _CosmosProTenantDatabaseContextFactory;
        public IntegrationDataAgentJobExecutionLoggerFactory(
            CosmosProTenantDatabaseContextFactory cosmosProTenantDatabaseContextFactory)
        {
            _CosmosProTenantDatabaseContextFactory = cosmosProTenantDatabaseContextFactory;
        }



    }
}
