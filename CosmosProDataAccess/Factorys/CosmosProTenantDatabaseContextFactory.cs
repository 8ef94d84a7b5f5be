/*
 * Opens a context on a company's own database, found either from an access token stored centrally
 * or from a company record the caller already holds. The token path makes two central queries in
 * order: first the token row, then the company row whose EMPRESA equals the token's CompanyId.
 * That row's host, database name and login become the connection string.
 */
using CosmosProDataAccess.Contexts;
using CosmosProDataModel.Entities.Central;
using System;
using System.Linq;

namespace CosmosProDataAccess.Factorys
{
    public class CosmosProTenantDatabaseContextFactory
    {
        private readonly CosmosProCentralDatabaseContext _CosmosProCentralDatabaseContext;
        private readonly SqlServerConnectionTenantFactory _SqlConnectionTenantFactory;

        #region PUBLIC METHODS
            public CosmosProTenantDatabaseContextFactory(CosmosProCentralDatabaseContext cosmosProCentralDatabaseContext, SqlServerConnectionTenantFactory sqlConnectionTenantFactory)
            {
                _SqlConnectionTenantFactory = sqlConnectionTenantFactory;
                _CosmosProCentralDatabaseContext = cosmosProCentralDatabaseContext;
            }

            public CosmosProTenantDatabaseContext Create(Guid TenantToken)
            {
                var Token =
                    _CosmosProCentralDatabaseContext.CompanyAccessTokens
                    .Where(ct => ct.Token == TenantToken)
                    .FirstOrDefault();
                
                // An unknown token is refused here, before its company is looked up.
                if (Token == null)
                    throw new ArgumentException($"Token de acesso {TenantToken} inexistente.", nameof(TenantToken));

                // If no company row matches, Tenant is null and GetSQLConnString throws a
                // NullReferenceException when it reads the name.
                var Tenant =
                    _CosmosProCentralDatabaseContext.GetTenantsQuery()
                    .Where(t => t.EMPRESA == Token.CompanyId)
                    .FirstOrDefault();

                // The caller owns the new context and must dispose it.
                return new CosmosProTenantDatabaseContext(_SqlConnectionTenantFactory.GetSQLConnString(Tenant));
            }

            /// <summary>
            /// Skips both central lookups, so the given record alone decides the target database.
            /// </summary>
            public CosmosProTenantDatabaseContext Create(Tenant tenant)
            {
                return new CosmosProTenantDatabaseContext(_SqlConnectionTenantFactory.GetSQLConnString(tenant));
            }
        #endregion

    }
}
