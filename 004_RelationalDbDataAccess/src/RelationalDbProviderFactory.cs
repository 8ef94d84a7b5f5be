using CosmosProDataModel.Enums.Tenant;
using RelationalDbDataAccess.DbProviders.Relational;
using RelationalDbDataAccess.DbProviders.Relational.Abstract;

namespace RelationalDbDataAccess
{
    /// <summary>
    /// Maps a tenant's database kind to the provider that builds its connections and commands.
    /// </summary>
    public class RelationalDbProviderFactory
    {
        /// <summary>
        /// Only Value1 yields a provider; every other value, including unknown ones, returns null,
        /// so callers must check for null.
        /// </summary>
        public RelationalDbProvider Create(RelationalDbServiceType relationalDbServiceType)
        {
            RelationalDbProvider relationalDbProvider = null; ;

            switch (relationalDbServiceType)
            {
                //MS SQLSERVER
                case RelationalDbServiceType.Value1:
                    relationalDbProvider = new MSSQLServerDbProvider();
                    break;
                case RelationalDbServiceType.Value2:
                    break;
                case RelationalDbServiceType.Value3:
                    break;
                case RelationalDbServiceType.Value4:
                    break;
                default:
                    break;
            }

            return relationalDbProvider;
        }
    }
}
