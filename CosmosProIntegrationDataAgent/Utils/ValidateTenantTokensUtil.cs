using CosmosProDataAccess.Contexts;
using CosmosProDataModel.Entities.Tenant;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CosmosProIntegrationDataAgent.Utils
{
    /// <summary>
    /// Checks the agent's tokens against the company database.
    /// </summary>
    public class ValidateTenantTokensUtil
    {
        private readonly CosmosProTenantDatabaseContext _CosmosProTenantDatabaseContext;

        public ValidateTenantTokensUtil(CosmosProTenantDatabaseContext cosmosProTenantDatabaseContext)
        {
            _CosmosProTenantDatabaseContext = cosmosProTenantDatabaseContext;
        }

        /// <summary>
        /// Valid only when the agent of AgentToken is registered for this host; an agent moved to
        /// another host is not valid here. The agent comes back tracked, so its changes save.
        /// </summary>
        public async Task<(bool, IntegrationDataAgent)> ValidateCosmosAgentToken(Guid AgentToken, Guid HostToken)
        {
            var IntegrationDataAgent = await _CosmosProTenantDatabaseContext.IntegrationDataAgents
                .Where(a => a.Token == AgentToken)
                .FirstOrDefaultAsync();

            if (IntegrationDataAgent == null || IntegrationDataAgent.HostToken != HostToken)
            {
                return (false, null);
            }

            return (true, IntegrationDataAgent);
        }
    }
}
