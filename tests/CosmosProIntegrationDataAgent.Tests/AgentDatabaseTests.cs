/*
 * Tests the two token checks, the tenant context factory and the execution log against one SQLite
 * database held in memory. xUnit creates a new instance of the class for each test, so every test
 * gets freshly created tables and a freshly seeded company 15, and Dispose drops them. Both
 * contexts share that one database, so central rows and tenant rows sit side by side. Two of the
 * tests only inspect connection strings built for SQL Server and never connect to it.
 */
using CosmosProDataAccess.Contexts;
using CosmosProDataAccess.Factorys;
using CosmosProDataModel.Entities.Central;
using CosmosProDataModel.Entities.Tenant;
using CosmosProIntegrationDataAgent.Services;
using CosmosProIntegrationDataAgent.Utils;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace CosmosProIntegrationDataAgent.Tests
{
    /// <summary>
    /// The contexts on SQLite in memory, with tables made here: the SQL Server defaults of the
    /// maps (getutcdate, newid) do not run on SQLite.
    /// </summary>
    public class AgentDatabaseTests : IDisposable
    {
        /// <summary>
        /// An in-memory SQLite database lives only while this connection stays open and is private
        /// to it. That is why both contexts are handed this same connection object.
        /// </summary>
        private readonly SqliteConnection _Connection = new SqliteConnection("DataSource=:memory:");
        private readonly CosmosProCentralDatabaseContext _Central;
        private readonly CosmosProTenantDatabaseContext _Tenant;

        public AgentDatabaseTests()
        {
            // The connection is opened before the tables are created and stays open for the whole
            // test, because closing it would drop the database.
            _Connection.Open();
            using (var Create = _Connection.CreateCommand())
            {
                // Only the executions table has defaults for Guid and CreatedUtc, since its rows
                // come from the log service. The token and agent rows that the tests build set
                // those values themselves. Company 15 is the only seeded company.
                Create.CommandText = @"
                    CREATE TABLE CompanyAccessTokens (Id INTEGER PRIMARY KEY, CompanyId NUMERIC NOT NULL, token TEXT NOT NULL,
                        ativo INTEGER, vencimento TEXT NOT NULL, Guid TEXT NOT NULL, CreatedUtc TEXT NOT NULL,
                        RowVersion BLOB DEFAULT (randomblob(8)), Name TEXT NOT NULL, Description TEXT NOT NULL, TimeSpanInMonths INTEGER NOT NULL);
                    CREATE TABLE Empresas (EMPRESA NUMERIC, NOME TEXT, DESCRICAO TEXT, IP_BANCO TEXT, NOME_BANCO TEXT,
                        SENHA_BANCO TEXT, USUARIO_BANCO TEXT, DESATIVADO TEXT);
                    INSERT INTO Empresas VALUES (15, 'Empresa Quinze', '', 'tenant-db', 'EMPRESA_15', 'secret', 'agent', 'N');
                    CREATE TABLE IntegrationDataAgents (Id INTEGER PRIMARY KEY, Name TEXT NOT NULL, Description TEXT NOT NULL,
                        Guid TEXT NOT NULL, CreatedUtc TEXT NOT NULL, RowVersion BLOB DEFAULT (randomblob(8)), Token TEXT NOT NULL,
                        Status INTEGER NOT NULL, HostToken TEXT NOT NULL, TimeLastSignOfLife TEXT, AgentVersionLastSignOfLife TEXT);
                    CREATE TABLE IntegrationDataAgentJobExecutions (Id INTEGER PRIMARY KEY, JobId INTEGER NOT NULL, LogText TEXT NOT NULL,
                        Status INTEGER NOT NULL, ExecutionParameters TEXT, Guid TEXT NOT NULL DEFAULT (hex(randomblob(16))),
                        CreatedUtc TEXT NOT NULL DEFAULT (datetime('now')), RowVersion BLOB DEFAULT (randomblob(8)));";
                // Microsoft.Data.Sqlite runs each statement of the text in turn, so one call
                // creates every table and the seed row.
                Create.ExecuteNonQuery();
            }
            _Central = new CosmosProCentralDatabaseContext(new DbContextOptionsBuilder<CosmosProCentralDatabaseContext>().UseSqlite(_Connection).Options);
            _Tenant = new CosmosProTenantDatabaseContext(new DbContextOptionsBuilder<CosmosProTenantDatabaseContext>().UseSqlite(_Connection).Options);
        }

        /// <summary>
        /// The contexts are disposed first, then the connection, whose closing removes the
        /// in-memory database.
        /// </summary>
        public void Dispose()
        {
            _Central.Dispose();
            _Tenant.Dispose();
            _Connection.Dispose();
        }

        /// <summary>
        /// Returns the token's Token GUID, the value the validator looks up, not the row Id.
        /// SaveChanges runs at once so the validator's query finds the row.
        /// </summary>
        private Guid AddCompanyToken(decimal CompanyId, bool Ativo, DateTimeOffset Vencimento)
        {
            var Token = new CompanyAccessToken
            {
                CompanyId = CompanyId, Token = Guid.NewGuid(), Ativo = Ativo, Vencimento = Vencimento,
                Guid = Guid.NewGuid(), CreatedUtc = DateTimeOffset.UtcNow, Name = "token", Description = ""
            };
            _Central.CompanyAccessTokens.Add(Token);
            _Central.SaveChanges();
            return Token.Token;
        }

        [Fact]
        public async Task TenantTokenIsValidOnlyWhenActiveUnexpiredAndItsCompanyHasATenant()
        {
            var Validate = new ValidateCentralTokensUtil(_Central);
            var NextYear = DateTimeOffset.Now.AddYears(1);

            // Company 15 was seeded, so an active token expiring in a year is valid, and its
            // tenant carries the seeded NOME_BANCO.
            var (Valid, Tenant) = await Validate.ValidateCosmosTenantToken(AddCompanyToken(15, true, NextYear));
            Assert.True(Valid);
            Assert.Equal("EMPRESA_15", Tenant.NOME_BANCO);

            // The four failing cases, in order, are a token never saved, an inactive token, one
            // that expired a minute ago, and an active token for company 16, which was never
            // seeded.
            Assert.Equal((false, null), await Validate.ValidateCosmosTenantToken(Guid.NewGuid()));
            Assert.Equal((false, null), await Validate.ValidateCosmosTenantToken(AddCompanyToken(15, false, NextYear)));
            Assert.Equal((false, null), await Validate.ValidateCosmosTenantToken(AddCompanyToken(15, true, DateTimeOffset.Now.AddMinutes(-1))));
            Assert.Equal((false, null), await Validate.ValidateCosmosTenantToken(AddCompanyToken(16, true, NextYear)));
        }

        [Fact]
        public async Task AgentTokenIsValidOnlyOnItsOwnHost()
        {
            // Only the required fields are set. SQLite assigns Id on SaveChanges, which is why
            // Found.Id can be compared afterwards.
            var Agent = new IntegrationDataAgent
            {
                Name = "agent", Description = "", Guid = Guid.NewGuid(), CreatedUtc = DateTimeOffset.UtcNow,
                Token = Guid.NewGuid(), HostToken = Guid.NewGuid()
            };
            _Tenant.IntegrationDataAgents.Add(Agent);
            _Tenant.SaveChanges();
            var Validate = new ValidateTenantTokensUtil(_Tenant);

            var (Valid, Found) = await Validate.ValidateCosmosAgentToken(Agent.Token, Agent.HostToken);
            Assert.True(Valid);
            Assert.Equal(Agent.Id, Found.Id);

            // The right agent token with another host token fails, and so does an unknown agent
            // token with the right host token.
            Assert.False((await Validate.ValidateCosmosAgentToken(Agent.Token, Guid.NewGuid())).Item1);
            Assert.False((await Validate.ValidateCosmosAgentToken(Guid.NewGuid(), Agent.HostToken)).Item1);
        }

        [Fact]
        public void TenantContextFromACompanyTokenPointsAtTheTenantsDatabase()
        {
            var Token = AddCompanyToken(15, true, DateTimeOffset.Now.AddYears(1));

            // The asserts below expect the seeded company's IP_BANCO, NOME_BANCO and USUARIO_BANCO
            // to become the data source, catalog and user, and its NOME to appear in the
            // application name. Only the connection string is read.
            using var TenantContext = new CosmosProTenantDatabaseContextFactory(_Central, new SqlServerConnectionTenantFactory()).Create(Token);

            var Connection = new Microsoft.Data.SqlClient.SqlConnectionStringBuilder(TenantContext.Database.GetConnectionString());
            Assert.Equal("tenant-db", Connection.DataSource);
            Assert.Equal("EMPRESA_15", Connection.InitialCatalog);
            Assert.Equal("agent", Connection.UserID);
            Assert.Equal("Cosmos Pro Integration Data Agent - Tenant 'Empresa Quinze'", Connection.ApplicationName);
        }

        [Fact]
        public void CentralContextWithoutOptionsConnectsThroughTheSetting()
        {
            // This context is built without options, so it has to configure itself. The test reads
            // only the resulting connection string.
            using var Central = new CosmosProCentralDatabaseContext();

            // appsettings.json beside the program, here beside the tests, points at this machine.
            var Connection = new Microsoft.Data.SqlClient.SqlConnectionStringBuilder(Central.Database.GetConnectionString());
            Assert.Equal("localhost", Connection.DataSource);
            Assert.Equal("DASHBOARD_WEB_CENTRAL", Connection.InitialCatalog);
        }

        [Fact]
        public async Task ExecutionLogSavesOneRecordWithEveryLine()
        {
            var Log = new IntegrationDataAgentJobExecutionLogService(_Tenant, new IntegrationDataAgentJob { Id = 7 });

            await Log.Debug("extraindo");
            await Log.Debug("processando");
            await Log.Save();

            // The asserts require that both Debug calls and Save produce exactly one row, with
            // JobId 7 and the two messages as separate lines in call order.
            var Execution = Assert.Single(_Tenant.IntegrationDataAgentJobExecutions.AsNoTracking().ToList());
            Assert.Equal(7, Execution.JobId);
            // RemoveEmptyEntries means that a newline after the last line does not count as a
            // third line.
            var Lines = Execution.LogText.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, Lines.Length);
            Assert.EndsWith(" - extraindo", Lines[0]);
            Assert.EndsWith(" - processando", Lines[1]);
        }
    }
}
