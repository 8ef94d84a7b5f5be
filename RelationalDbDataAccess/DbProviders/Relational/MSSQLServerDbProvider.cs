/*
 * Provides SQL Server connections, commands and schema tables through Microsoft.Data.SqlClient,
 * for use with the shared SMO table mapping.
 */
using RelationalDbDataAccess.DbProviders.Relational.Abstract;
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;

namespace RelationalDbDataAccess.DbProviders.Relational
{
    public class MSSQLServerDbProvider : RelationalDbProvider
    {
        public override DbCommand CreateDbCommand(string Text)
        {
            return new SqlCommand(Text);
        }

        public override DbConnection CreateConnection(string HostName, int ServicePort, string InitialCatalog, string User, string Password)
        {
            SqlConnectionStringBuilder SQLConnectionStringBuilder = new SqlConnectionStringBuilder()
            {
                DataSource = HostName + ((ServicePort > 0) ? "," + ServicePort.ToString() : ""),
                InitialCatalog = InitialCatalog,
                UserID = User,
                Password = Password
            };

            return new SqlConnection(SQLConnectionStringBuilder.ConnectionString);
        }

        public override DataTable GetSchemaTable(IDataReader reader)
        {
            // The reader must be a SqlDataReader. Any other reader makes the as-cast null, and the
            // call then throws NullReferenceException.
            return (reader as SqlDataReader).GetSchemaTable();
        }
    }
}
