/*
 * Exercises the relational database providers and the SQL Server tenant connection string builder.
 * Two tests run against live PostgreSQL and MySQL servers: each creates a temporary table, reads
 * one row through a parameterized query, takes the provider's schema table and scripts an SMO
 * table from it, then checks the column types in the script. The Oracle and base-mapping tests
 * call GetTypeFromSchemaColumn directly with hand-built column definitions. One test checks that
 * an unknown database kind yields no provider. The last one parses the composed connection strings
 * with SqlConnectionStringBuilder.
 */
using CosmosProDataAccess.Factorys;
using CosmosProDataModel.Entities.Central;
using CosmosProDataModel.Enums.Tenant;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Sdk.Sfc;
using Microsoft.SqlServer.Management.Smo;
using Oracle.ManagedDataAccess.Client;
using RelationalDbDataAccess;
using RelationalDbDataAccess.DbProviders.Relational.Abstract;
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using ColumnDefinition = RelationalDbDataAccess.DbProviders.Relational.Abstract.RelationalDbProvider.ColumnDefinition;

namespace CosmosProIntegrationDataAgent.Tests
{
    /// <summary>
    /// The PostgreSQL and MariaDB servers that .ci/run starts on this machine, database, user and
    /// password agent_test; SMO scripts against a server in offline mode.
    /// </summary>
    public class RelationalDbProviderTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own factory.
        /// </summary>
        private readonly RelationalDbProviderFactory _Factory = new RelationalDbProviderFactory();

        /// <summary>
        /// Returns the rows matching name 'first' together with the T-SQL that SMO scripts for the
        /// table the provider builds from the reader's schema.
        /// </summary>
        private static async Task<(DataTable Data, string Script)> ExtractAndScript(RelationalDbProvider Provider, int Port, string CreateTableSql)
        {
            // The temporary table exists only in this session, so creating it and selecting from
            // it must share this connection, and it disappears when the connection is disposed, so
            // repeated runs do not clash.
            using var Connection = Provider.CreateConnection("localhost", Port, "agent_test", "agent_test", "agent_test");
            await Connection.OpenAsync();

            using (var Create = Provider.CreateDbCommand(CreateTableSql))
            {
                Create.Connection = Connection;
                await Create.ExecuteNonQueryAsync();
            }

            // The filter matches only the 'first' row, which is why the tests expect a single row
            // even though two rows are inserted.
            using var Command = Provider.CreateDbCommand("select * from sample where name = @name");
            Command.Connection = Connection;
            var Parameter = Command.CreateParameter();
            Parameter.ParameterName = "name";
            Parameter.Value = "first";
            Command.Parameters.Add(Parameter);

            using var Reader = await Command.ExecuteReaderAsync();
            // The schema table is taken while the reader is still open, before Data.Load consumes
            // the rows.
            DataTable Schema = Provider.GetSchemaTable(Reader);
            var Data = new DataTable();
            Data.Load(Reader);

            // The server version and engine are set explicitly so that SMO does not need a live
            // server to learn them.
            var SmoConnection = new ServerConnection
            {
                TrueName = "offline",
                ServerVersion = new ServerVersion(16, 0, 1000),
                DatabaseEngineType = DatabaseEngineType.Standalone,
                DatabaseEngineEdition = DatabaseEngineEdition.Enterprise
            };
            var Server = new Server(SmoConnection);
            ((ISfcHasConnection)Server).ConnectionContext.Mode = SfcConnectionContextMode.Offline;

            Table Table = Provider.GetSmoTable(new Database(Server, "agent_test"), Schema, "Extracted");
            // Script returns a string collection, so its entries are joined for the substring
            // checks.
            return (Data, string.Concat(Table.Script().Cast<string>()));
        }

        [Fact]
        public async Task PostgresProviderExtractsRowsAndScriptsTheirTable()
        {
            // The columns cover many Postgres types. varchar(10000) and text both end up as
            // varchar(max), and timestamp and timestamptz map differently.
            var (Data, Script) = await ExtractAndScript(_Factory.Create(RelationalDbServiceType.Postgres), 5432, @"
                create temp table sample (name varchar(50) not null, note text, amount numeric(10,2),
                    created timestamp, changed timestamptz, day date, ratio double precision, active boolean, id uuid, remark varchar(10000));
                insert into sample values
                    ('first', 'x', 12.34, now(), now(), current_date, 0.5, true, gen_random_uuid(), 'r'),
                    ('second', 'y', 1, now(), now(), current_date, 1, false, gen_random_uuid(), 'r');");

            Assert.Single(Data.Rows);
            // numeric(10,2) reads back as the decimal 12.34, and a date column reads back as
            // DateTime.
            Assert.Equal(12.34m, Data.Rows[0]["amount"]);
            Assert.IsType<DateTime>(Data.Rows[0]["day"]);
            // This Postgres path keeps varchar, whereas the MySQL test below gets nvarchar for the
            // same declaration.
            Assert.Contains("[name] [varchar](50)", Script);
            Assert.Contains("[note] [varchar](max) NULL", Script);
            Assert.Contains("[amount] [numeric](10, 2) NULL", Script);
            Assert.Contains("[created] [datetime] NULL", Script);
            // timestamp becomes datetime, but timestamptz becomes datetime2(7).
            Assert.Contains("[changed] [datetime2](7) NULL", Script);
            Assert.Contains("[day] [date] NULL", Script);
            Assert.Contains("[ratio] [float]", Script);
            Assert.Contains("[active] [bit] NULL", Script);
            Assert.Contains("[id] [uniqueidentifier] NULL", Script);
            Assert.Contains("[remark] [varchar](max) NULL", Script);
        }

        [Fact]
        public async Task MySqlProviderExtractsRowsAndScriptsTheirTableThroughTheBaseMapping()
        {
            // The expected types agree with the base mapping tested below: strings become
            // nvarchar, and integers keep their width.
            var (Data, Script) = await ExtractAndScript(_Factory.Create(RelationalDbServiceType.Mysql), 3306, @"
                create temporary table sample (name varchar(50) not null, note text, amount decimal(10,2),
                    created datetime, active bool, quantity int, total bigint);
                insert into sample values ('first', 'x', 12.34, now(), true, 3, 4), ('second', 'y', 1, now(), false, 5, 6);");

            Assert.Single(Data.Rows);
            // The int column reads back as the boxed Int32 3.
            Assert.Equal(3, Data.Rows[0]["quantity"]);
            Assert.Contains("[name] [nvarchar](50) NOT NULL", Script);
            Assert.Contains("[note] [nvarchar](max) NULL", Script);
            Assert.Contains("[amount] [numeric](10, 2) NULL", Script);
            Assert.Contains("[created] [datetime] NULL", Script);
            Assert.Contains("[active] [bit] NULL", Script);
            Assert.Contains("[quantity] [int] NULL", Script);
            Assert.Contains("[total] [bigint] NULL", Script);
        }

        [Fact]
        public void OracleMappingFollowsTheProviderType()
        {
            var Oracle = _Factory.Create(RelationalDbServiceType.Oracle);
            // Map builds a column definition whose ProviderType carries the OracleDbType as an
            // int; size, precision and scale default to zero.
            DataType Map(Type Type, OracleDbType ProviderType, int Size = 0, short Precision = 0, short Scale = 0) =>
                Oracle.GetTypeFromSchemaColumn(new ColumnDefinition { DataType = Type, ProviderType = (int)ProviderType, ColumnSize = Size, NumericPrecision = Precision, NumericScale = Scale });

            Assert.Equal(DataType.NVarCharMax, Map(typeof(string), OracleDbType.Long));
            Assert.Equal(DataType.Char(10), Map(typeof(string), OracleDbType.Char, 10));
            Assert.Equal(DataType.VarChar(30), Map(typeof(string), OracleDbType.Varchar2, 30));
            Assert.Equal(DataType.VarCharMax, Map(typeof(string), OracleDbType.Clob));
            // Decimal with precision 38 maps to float rather than numeric.
            Assert.Equal(DataType.Float, Map(typeof(decimal), OracleDbType.Decimal, Precision: 38));
            // SMO's Numeric takes the scale first, so Numeric(2, 10) means precision 10 and scale
            // 2, which matches the inputs.
            Assert.Equal(DataType.Numeric(2, 10), Map(typeof(decimal), OracleDbType.Int64, Precision: 10, Scale: 2));
            // TimeStampTZ keeps its scale of 6 as datetimeoffset(6), while Date maps to
            // datetime2(7).
            Assert.Equal(DataType.DateTimeOffset(6), Map(typeof(DateTime), OracleDbType.TimeStampTZ, Scale: 6));
            Assert.Equal(DataType.DateTime2(7), Map(typeof(DateTime), OracleDbType.Date));
            // A Guid carried as Raw has no mapping and throws InvalidCastException.
            Assert.Throws<InvalidCastException>(() => Map(typeof(Guid), OracleDbType.Raw));
        }

        [Fact]
        public void BaseMappingCutsStringsAbove4000AndBinariesAbove8000AndRefusesUnmappedTypes()
        {
            var SqlServer = _Factory.Create(RelationalDbServiceType.SqlServer);

            // 4000 is the largest string size kept as sized nvarchar; one more, 4001, becomes
            // nvarchar(max).
            Assert.Equal(DataType.NVarChar(4000), SqlServer.GetTypeFromSchemaColumn(new ColumnDefinition { DataType = typeof(string), ColumnSize = 4000 }));
            Assert.Equal(DataType.NVarCharMax, SqlServer.GetTypeFromSchemaColumn(new ColumnDefinition { DataType = typeof(string), ColumnSize = 4001 }));
            // A binary size of 8001 exceeds the sized range and becomes varbinary(max).
            Assert.Equal(DataType.VarBinaryMax, SqlServer.GetTypeFromSchemaColumn(new ColumnDefinition { DataType = typeof(byte[]), ColumnSize = 8001 }));
            // double has no base mapping and throws, even though the Postgres test maps double
            // precision to float.
            Assert.Throws<InvalidCastException>(() => SqlServer.GetTypeFromSchemaColumn(new ColumnDefinition { DataType = typeof(double) }));
        }

        [Fact]
        public void UnknownDatabaseKindGivesNoProvider()
        {
            // An enum value cast from 0 yields null rather than an exception.
            Assert.Null(_Factory.Create((RelationalDbServiceType)0));
        }

        [Fact]
        public void TenantConnectionStringWritesThePortAndCutsTheApplicationName()
        {
            var Factory = new SqlServerConnectionTenantFactory();

            // The overload that takes a port writes the data source as host, comma, space, port:
            // "db01, 1433".
            var WithPort = new Microsoft.Data.SqlClient.SqlConnectionStringBuilder(Factory.GetSQLConnString("db01", 1433, "Tenant", "user", "secret", "app"));
            Assert.Equal("db01, 1433", WithPort.DataSource);

            // The 200-character tenant name pushes the application name past its cut.
            var Tenant = new Tenant { NOME = new string('x', 200), IP_BANCO = "db01", NOME_BANCO = "Tenant", USUARIO_BANCO = "user", SENHA_BANCO = "secret" };
            var LongName = new Microsoft.Data.SqlClient.SqlConnectionStringBuilder(Factory.GetSQLConnString(Tenant));
            // The application name is cut to exactly 128 characters, keeping the fixed prefix
            // followed by the quoted tenant name.
            Assert.Equal(128, LongName.ApplicationName.Length);
            Assert.StartsWith("Cosmos Pro Integration Data Agent - Tenant 'xxx", LongName.ApplicationName);
            // Without a port, the data source is just the host.
            Assert.Equal("db01", LongName.DataSource);
        }
    }
}
