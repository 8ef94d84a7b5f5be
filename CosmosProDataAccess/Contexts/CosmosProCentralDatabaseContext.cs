/*
 * Maps the central database, which holds company access tokens and per-company records of database
 * host, name and login, into Entity Framework Core. Options come from the caller through the
 * options constructor or, when none are set, from configuration read in OnConfiguring.
 * GetTenantsQuery reads company rows by raw SQL that callers narrow further with LINQ, as the
 * tenant context factory does to find a company's database.
 */
using CosmosProDataAccess.Entities.Mappings.Central;
using CosmosProDataModel.Entities.Central;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System;
using System.Linq;

namespace CosmosProDataAccess.Contexts
{
    public class CosmosProCentralDatabaseContext : DbContext
    {
        public CosmosProCentralDatabaseContext() { }

        public CosmosProCentralDatabaseContext(DbContextOptions<CosmosProCentralDatabaseContext> options) : base(options) { }

        public virtual DbSet<CompanyAccessToken> CompanyAccessTokens { get; set; }
        public virtual DbSet<Tenant> Tenants { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The setting ConnectionStrings:CosmosProCentral, from appsettings.json beside the
            // program or from the environment, applies only when no options were passed in, such
            // as with the parameterless constructor.
            if (!optionsBuilder.IsConfigured)
            {
                // Lazy-loading proxies load navigation properties when they are first read, so the
                // context must still be open at that time.
                optionsBuilder
                    .UseLazyLoadingProxies()
                    .UseSqlServer(new ConfigurationBuilder()
                        .SetBasePath(AppContext.BaseDirectory)
                        .AddJsonFile("appsettings.json", optional: true)
                        .AddEnvironmentVariables()
                        .Build()
                        .GetConnectionString("CosmosProCentral"));
            }
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.HasAnnotation("ProductVersion", "2.2.6-servicing-10079");
            modelBuilder.ApplyConfiguration(new CompanyAccessTokensMap());
            modelBuilder.ApplyConfiguration(new TenantMap());
        }

        /// <summary>
        /// The raw select must return every column the Tenant mapping reads. EF Core wraps it as a
        /// subquery, so a following Where or FirstOrDefault runs on the server rather than in
        /// memory.
        /// </summary>
        public IQueryable<Tenant> GetTenantsQuery()
        {
            return Tenants.FromSqlRaw(@"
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
        }
    }

}
