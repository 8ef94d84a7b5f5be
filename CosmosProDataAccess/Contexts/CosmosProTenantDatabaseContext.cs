/*
 * Entity Framework Core context for one company's own database, holding integration data agents
 * with their database connections, jobs, job executions and scripts. It is built from a connection
 * string, normally the one the tenant factory derives from the central company record, or from
 * ready-made options. The empty OnConfiguring adds nothing, so whatever a constructor receives is
 * the whole configuration.
 */
using CosmosProDataAccess.Entities.Mappings.Tenant;
using CosmosProDataModel.Entities.Tenant;
using Microsoft.EntityFrameworkCore;

namespace CosmosProDataAccess.Contexts
{
    public class CosmosProTenantDatabaseContext : DbContext
    {
        private CosmosProTenantDatabaseContext() { }

        /// <summary>
        /// The static helper runs before the base constructor and turns the string into SQL Server
        /// options with lazy-loading proxies switched on.
        /// </summary>
        public CosmosProTenantDatabaseContext(string ConnectionString) : base(CreateDbContextOptionsStringConn(ConnectionString)) { }

        static DbContextOptions<CosmosProTenantDatabaseContext> CreateDbContextOptionsStringConn(string SqlServerTenantConnectionString)
        {
            var optionsBuilder = new DbContextOptionsBuilder<CosmosProTenantDatabaseContext>();

            optionsBuilder
                .UseSqlServer(SqlServerTenantConnectionString)
                .UseLazyLoadingProxies();

            return optionsBuilder.Options;
        }

        /// <summary>
        /// Unlike the string constructor, this one turns lazy loading on only if the given options
        /// already enable it.
        /// </summary>
        public CosmosProTenantDatabaseContext(DbContextOptions<CosmosProTenantDatabaseContext> options) : base(options) { }

        public virtual DbSet<IntegrationDataAgent> IntegrationDataAgents { get; set; }
        public virtual DbSet<IntegrationDataAgentDbConnection> IntegrationDataAgentDbConnections { get; set; }
        public virtual DbSet<IntegrationDataAgentJob> IntegrationDataAgentJobs { get; set; }
        public virtual DbSet<IntegrationDataAgentJobExecution> IntegrationDataAgentJobExecutions { get; set; }
        public virtual DbSet<IntegrationDataAgentScripts> IntegrationDataAgentScripts { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.HasAnnotation("ProductVersion", "2.2.6-servicing-10079");
            modelBuilder.ApplyConfiguration(new IntegrationDataAgentMap());
            modelBuilder.ApplyConfiguration(new IntegrationDataAgentDbConnectionMap());
            modelBuilder.ApplyConfiguration(new IntegrationDataAgentJobMap());
            modelBuilder.ApplyConfiguration(new IntegrationDataAgentJobExecutionMap());
            modelBuilder.ApplyConfiguration(new IntegrationDataAgentScriptsMap());
        }
    }
}
