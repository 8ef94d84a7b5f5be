/*
 * Creates an SQL Server Management Objects Server for a company's database. It wraps an unopened
 * SqlConnection, built from the company record by the shared connection factory, in a
 * ServerConnection.
 */
using CosmosProDataModel.Entities.Central;
using Microsoft.SqlServer.Management.Smo;

namespace CosmosProDataAccess.Factorys
{
    public class SqlServerSmoServerFactory
    {
        private readonly SqlServerConnectionTenantFactory _SqlConnectionTenantFactory;

        #region PUBLIC METHODS
            public SqlServerSmoServerFactory(SqlServerConnectionTenantFactory sqlConnectionTenantFactory)
            {
                _SqlConnectionTenantFactory = sqlConnectionTenantFactory;
            }

            /// <summary>
            /// SMO opens the connection only when the Server first needs it, so a failed login
            /// shows up then and not here.
            /// </summary>
            public Server Create(Tenant tenant)
            {
                return new Server(
                    new Microsoft.SqlServer.Management.Common.ServerConnection(
                        _SqlConnectionTenantFactory.Create(tenant)));
            }
        #endregion
    }
}
