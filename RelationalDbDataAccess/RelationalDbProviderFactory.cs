/*
 * Maps a database service type to the matching concrete RelationalDbProvider. Callers can then
 * open connections, build commands and read schemas without knowing which database sits behind
 * them.
 */
using CosmosProDataModel.Enums.Tenant;
using RelationalDbDataAccess.DbProviders.Relational;
using RelationalDbDataAccess.DbProviders.Relational.Abstract;

namespace RelationalDbDataAccess
{
    public class RelationalDbProviderFactory
    {
        /// <summary>
        /// Each known database kind yields its provider; an unknown value returns null, so callers
        /// must check for null.
        /// </summary>
        public RelationalDbProvider Create(RelationalDbServiceType relationalDbServiceType)
        {
            RelationalDbProvider relationalDbProvider = null;

            // Every call creates a new provider instance, and nothing is cached or shared between
            // calls.
            switch (relationalDbServiceType)
            {
                //MS SQLSERVER
                case RelationalDbServiceType.SqlServer:
                    relationalDbProvider = new MSSQLServerDbProvider();
                    break;
                case RelationalDbServiceType.Oracle:
                    relationalDbProvider = new OracleDbProvider();
                    break;
                case RelationalDbServiceType.Postgres:
                    relationalDbProvider = new PostgreSQLDbProvider();
                    break;
                case RelationalDbServiceType.Mysql:
                    relationalDbProvider = new MySqlDbProvider();
                    break;
                default:
                    break;
            }

            return relationalDbProvider;
        }
    }
}
