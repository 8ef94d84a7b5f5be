/*
 * Builds SQL Server connection strings and unopened SqlConnection objects, either from separate
 * host, port, catalog and login values or from a central company record. The record path names the
 * application after the company and passes port zero, so the stored host is used exactly as
 * written.
 */
using CosmosProDataModel.Entities.Central;
using Microsoft.Data.SqlClient;

namespace CosmosProDataAccess.Factorys
{
    public class SqlServerConnectionTenantFactory
    {
        public SqlConnection Create(Tenant tenant)
        {
            return new SqlConnection(GetSQLConnString(tenant));
        }

        public SqlConnection Create(string HostName, int Port, string InitialCatalog, string UserName, string UserPassword, string AppName)
        {
            return new SqlConnection(GetSQLConnString(HostName, Port, InitialCatalog, UserName, UserPassword, AppName));
        }

        public string GetSQLConnString(string HostName, int Port, string InitialCatalog, string UserName, string UserPassword, string AppName)
        {
            // A positive port is appended after a comma, so host db1 with port 1433 gives data
            // source "db1, 1433", while zero or a negative port leaves the host alone.
            var builder = new SqlConnectionStringBuilder()
            {
                DataSource = Port > 0 ? $"{HostName}, {Port}" : HostName,
                InitialCatalog = InitialCatalog,
                UserID = UserName,
                Password = UserPassword,
                ApplicationName = AppName
            };

            return builder.ConnectionString;
        }

        public string GetSQLConnString(Tenant tenant)
        {
            string AppName = "Cosmos Pro Integration Data Agent - Tenant '" + tenant.NOME + "'";
            // Keeps only the first 128 characters, because SqlConnectionStringBuilder refuses a
            // longer ApplicationName.
            AppName = AppName.Length > 128 ? AppName.Substring(0, 128) : AppName;

            return GetSQLConnString(tenant.IP_BANCO, 0, tenant.NOME_BANCO, tenant.USUARIO_BANCO, tenant.SENHA_BANCO, AppName);
        }
    }
}
