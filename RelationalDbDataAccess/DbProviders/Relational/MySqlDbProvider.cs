/*
 * Provides MySQL connections, commands and schema tables through the Devart MySql client, for use
 * with the shared SMO table mapping.
 */
using Devart.Data.MySql;
using RelationalDbDataAccess.DbProviders.Relational.Abstract;
using System.Data;
using System.Data.Common;

namespace RelationalDbDataAccess.DbProviders.Relational
{
    public class MySqlDbProvider : RelationalDbProvider
    {
        public override DbCommand CreateDbCommand(string Text)
        {
            return new MySqlCommand(Text);
        }

        public override DbConnection CreateConnection(string HostName, int ServicePort, string InitialCatalog, string User, string Password)
        {
            MySqlConnectionStringBuilder ConnectionStringBuilder = new MySqlConnectionStringBuilder()
            {
                Server = HostName,
                Database = InitialCatalog,
                UserId = User,
                Password = Password
            };

            // The port is set only when it is positive. Otherwise it stays unset and the client
            // uses its default port.
            if (ServicePort > 0)
            {
                ConnectionStringBuilder.Port = ServicePort;
            }

            return new MySqlConnection(ConnectionStringBuilder.ConnectionString);
        }

        public override DataTable GetSchemaTable(IDataReader reader)
        {
            // The reader must be a MySqlDataReader. With any other reader the as-cast yields null,
            // and the call throws NullReferenceException.
            return (reader as MySqlDataReader).GetSchemaTable();
        }
    }
}
