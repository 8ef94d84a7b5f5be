using CosmosProDataAccess.Entities.Mappings.Central;
using CosmosProDataModel.Entities.Central;
using Microsoft.EntityFrameworkCore;
using System.Linq;

namespace CosmosProDataAccess.Contexts
{
    /// <summary>
    /// Central registry context holding access tokens and the company list that tenants are read
    /// from.
    /// </summary>
    public class CosmosProCentralDatabaseContext : DbContext
    {
        public CosmosProCentralDatabaseContext() { }

        public CosmosProCentralDatabaseContext(DbContextOptions<CosmosProCentralDatabaseContext> options) : base(options) { }

        public virtual DbSet<CompanyAccessToken> CompanyAccessTokens { get; set; }
        /// <summary>
        /// Tenants is a keyless query type, so its rows can be read but are never tracked or saved.
        /// </summary>
        public virtual DbSet<Tenant> Tenants { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The built-in connection applies only when no options were passed in, such as with
            // the parameterless constructor.
            if (!optionsBuilder.IsConfigured)
            {
                optionsBuilder
                    .UseLazyLoadingProxies()
                    .UseSqlServer("Server = central-db.example; Database = DASHBOARD_WEB_CENTRAL; User Id = app_user;Password = <PASSWORD>;");
            }
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.HasAnnotation("ProductVersion", "2.2.6-servicing-10079");
            modelBuilder.ApplyConfiguration(new CompanyAccessTokensMap());
            modelBuilder.ApplyConfiguration(new TenantMap());
        }

        /// <summary>
        /// Tenant rows come from raw SQL over Empresas; the selected columns must match the Tenant
        /// properties, and callers can compose further Where clauses on top.
        /// </summary>
        public IQueryable<Tenant> GetTenantsQuery()
        {
            var query = Tenants.FromSqlRaw(@"
                    Select
	                    EMPRESA,
	                    NOME,
	                    DESCRICAO,
	                    IP_BANCO,
	                    NOME_BANCO,
	                    SENHA_BANCO,
	                    USUARIO_BANCO,
	                    DESATIVADO
                    From
	                    Empresas A");

            return query;
        }
    }

}
