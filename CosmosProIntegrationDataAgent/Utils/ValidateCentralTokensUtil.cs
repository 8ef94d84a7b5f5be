using CosmosProDataAccess.Contexts;
using CosmosProDataModel.Entities.Central;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CosmosProIntegrationDataAgent.Utils
{
    /// <summary>
    /// Checks a company access token against the central database.
    /// </summary>
    public class ValidateCentralTokensUtil
    {
        private readonly CosmosProCentralDatabaseContext _CosmosProCentralDatabaseContext;

        public ValidateCentralTokensUtil(CosmosProCentralDatabaseContext cosmosProCentralDatabaseContext)
        {
            _CosmosProCentralDatabaseContext = cosmosProCentralDatabaseContext;
        }

        /// <summary>
        /// Valid only for an active token that has not expired and whose company has a tenant
        /// row; then the tenant is returned, otherwise (false, null).
        /// </summary>
        public async Task<(bool, Tenant)> ValidateCosmosTenantToken(Guid TenantToken)
        {
            var Token = await _CosmosProCentralDatabaseContext.CompanyAccessTokens
                .Where(ct => ct.Token == TenantToken && ct.Ativo == true)
                .FirstOrDefaultAsync();

            // The expiry is compared here, after the read, so the offset of each value counts.
            if (Token == null || Token.Vencimento <= DateTimeOffset.Now)
            {
                return (false, null);
            }

            var Tenant = await _CosmosProCentralDatabaseContext.GetTenantsQuery()
                .Where(t => t.EMPRESA == Token.CompanyId)
                .FirstOrDefaultAsync();

            return (Tenant != null, Tenant);
        }
    }
}
