/*
 * Runs one scheduled data integration. It reads the job id from the Quartz job data, checks the
 * tenant, host and agent tokens from local registry configuration against the central and tenant
 * databases, and loads the job definition with its connection. It may first run a pre-extraction
 * T-SQL on the tenant database to get one row of parameter values. It then runs the extraction
 * query against the local data source with those parameters and builds a matching temporary table
 * #Data on the tenant SQL Server from the result schema through SMO. The rows are bulk-copied into
 * #Data and the format-and-save T-SQL runs in a transaction on that same connection. Each guarded
 * step logs its failure and rethrows it as JobExecutionException.
 */
using System;
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using CosmosProDataAccess.Contexts;
using CosmosProDataAccess.Factorys;
using CosmosProDataModel.Entities.Central;
using CosmosProIntegrationDataAgent.Services;
using CosmosProIntegrationDataAgent.Utils;
using Microsoft.EntityFrameworkCore;
using Microsoft.SqlServer.Management.Smo;
using Quartz;
using RelationalDbDataAccess;
using Serilog;

namespace CosmosProIntegrationDataAgent.Jobs
{
    /// <summary>
    /// Quartz will not run two instances of the same job key at once. Each integration is scheduled
    /// under its own key, so different integrations can still run in parallel.
    /// </summary>
    [DisallowConcurrentExecution]
    public class ExecuteDataIntegrationJob : IJob
    {
        /// <summary>
        /// Overwritten from the job data map at the start of every Execute, so any value set before
        /// the run is not used.
        /// </summary>
        public int JobId { get; set; }
        public byte[] JobRowVersion { get; set; }
        private readonly CosmosProCentralDatabaseContext _CosmosProCentralDatabaseContext;
        private readonly RelationalDbProviderFactory _RelationalDbProviderFactory;
        private readonly CosmosProTenantDatabaseContextFactory _CosmosProTenantDatabaseContextFactory;
        private readonly WindowsRegistryConfigService _WindowsRegistryConfigService;
        private readonly SqlServerSmoServerFactory _SqlServerSmoServerFactory;
        private readonly SqlServerConnectionTenantFactory _SQLServerConnectionTenantFactory;
        private readonly ValidateCentralTokensUtil _ValidateCentralTokensUtil;
        /// <summary>
        /// Per-run state set inside Execute. GetScriptRemoteVariables uses this context's
        /// connection and GetScriptCreateExtractedDataTempTable uses _RelationalDbProvider, so both
        /// helpers must run after Execute has assigned them.
        /// </summary>
        private CosmosProTenantDatabaseContext _CosmosProTenantDatabase;
        private RelationalDbDataAccess.DbProviders.Relational.Abstract.RelationalDbProvider _RelationalDbProvider;
        private ValidateTenantTokensUtil _ValidateTenantTokensUtil;
        /// <summary>
        /// A fresh value per run. It becomes the name of the SMO schema table so the generated
        /// script holds a unique token that can be swapped for #Data.
        /// </summary>
        private Guid ExecutionGuid;
        public ExecuteDataIntegrationJob(
            CosmosProCentralDatabaseContext cosmosProCentralDatabaseContext,
            CosmosProTenantDatabaseContextFactory cosmosProTenantDatabaseContextFactory,
            RelationalDbProviderFactory relationalDbProviderFactory,
            WindowsRegistryConfigService windowsRegistryConfigService,
            SqlServerSmoServerFactory sqlServerSmoServerFactory,
            SqlServerConnectionTenantFactory sqlServerConnectionTenantFactory,
            ValidateCentralTokensUtil validateCentralTokensUtil
            )
        {
            _ValidateCentralTokensUtil = validateCentralTokensUtil;
            _SQLServerConnectionTenantFactory = sqlServerConnectionTenantFactory;

            _CosmosProCentralDatabaseContext = cosmosProCentralDatabaseContext;
            _WindowsRegistryConfigService = windowsRegistryConfigService;
            _CosmosProTenantDatabaseContextFactory = cosmosProTenantDatabaseContextFactory;
            _RelationalDbProviderFactory = relationalDbProviderFactory;
            _SqlServerSmoServerFactory = sqlServerSmoServerFactory;
        }

        public async Task Execute(IJobExecutionContext context)
        {
            ExecutionGuid = Guid.NewGuid();
            // The JobId is written into the job data by the scheduler job when it builds this job.
            JobId = context.JobDetail.JobDataMap.GetInt("JobId");
            JobRowVersion = (byte[])context.JobDetail.JobDataMap["JobRowVersion"];

            await Console.Out.WriteLineAsync($"{DateTime.Now} - Executando Integração de Id - {JobId} como nome - {context.JobDetail.Description}");

            // A missing tenant token stops the run before any database is touched.
            if (!_WindowsRegistryConfigService.TryGeTenantToken(out var TenantToken))
            {
                var message = "Agente não Configurado(Tenant)";
                Log.Logger.Warning(message);
                throw new JobExecutionException(message);
            }

            if (!_WindowsRegistryConfigService.TryGetHostToken(out var HostToken))
            {
                var message = "Agente não Configurado(HostToken)";
                Log.Logger.Warning(message);
                throw new JobExecutionException(message);
            }

            (bool TenantIsValid, Tenant Tenant) ValidateCosmosInquilinoTokenResult;
            try
            {
                ValidateCosmosInquilinoTokenResult = await _ValidateCentralTokensUtil.ValidateCosmosTenantToken(TenantToken);
            }
            catch (Exception ex)
            {
                var message = $"Erro ao Validar Token do Inquilino no Servidor Cosmos Pro.";
                Log.Logger.Error(ex, message);
                throw new JobExecutionException(message, ex);
            }
            // The tenant returned here selects both the EF tenant context and the direct SQL
            // connection used later.
            if (!ValidateCosmosInquilinoTokenResult.TenantIsValid)
            {
                var message = $"Token do Inquilino Inválido ou Inexistente no Servidor Cosmos Pro.";
                Log.Logger.Error(message);
                throw new JobExecutionException(message);
            }

            var Tenant = ValidateCosmosInquilinoTokenResult.Tenant;


            bool tryGetProcessAgentResult;
            Guid AgentToken;

            try
            {
                tryGetProcessAgentResult = _WindowsRegistryConfigService.TryGetAgentToken(out AgentToken);
            }
            catch (Exception ex)
            {

                var message = "Erro ao Obter o Token do Agent nas Configurações Locais.";
                Log.Logger.Error(ex, message);
                throw new JobExecutionException(message, ex);
            }

            // A false result ends the run even though no exception was raised.
            if (!tryGetProcessAgentResult)
            {
                var message = "Token do Agent mau formatado obtido nas Configurações Locais.";
                Log.Logger.Error(message);
                throw new JobExecutionException(message);
            }

            // Built per run for the validated tenant. The helpers below reach the database through
            // this field.
            _CosmosProTenantDatabase = _CosmosProTenantDatabaseContextFactory.Create(Tenant);
            // Released, with the connection that GetScriptRemoteVariables opens on it, when the
            // run ends, whether it ends in an exception or not.
            using var TenantDatabaseContext = _CosmosProTenantDatabase;

            // Built on the same tenant context, so the agent lookup and the job lookup below go to
            // one database session.
            _ValidateTenantTokensUtil = new(_CosmosProTenantDatabase);

            (bool isTokensValid, CosmosProDataModel.Entities.Tenant.IntegrationDataAgent IntegrationDataAgent) ValidateCosmosAgentTokenResult;
            
            try
            {
                ValidateCosmosAgentTokenResult = await _ValidateTenantTokensUtil.ValidateCosmosAgentToken(AgentToken, HostToken);
            }
            catch (Exception ex)
            {
                var message = "Erro ao tentar validar Token do Agente no Servidor Cosmos Pro.";
                Log.Logger.Error(ex, message);
                throw new JobExecutionException(message, ex);
            }

            if (!ValidateCosmosAgentTokenResult.isTokensValid)
            {
                var message = "Token do Agente ou do Host Inválido ou Inexistente no Servidor Cosmos Pro.";
                Log.Logger.Error(message);
                throw new JobExecutionException(message);
            }

            CosmosProDataModel.Entities.Tenant.IntegrationDataAgentJob JobConfig;

            try
            {
                // Connection is loaded eagerly because its host, port, catalog, credentials and
                // service type drive the extraction. FirstOrDefault yields null for an unknown id,
                // which is handled below.
                JobConfig = _CosmosProTenantDatabase
                .IntegrationDataAgentJobs
                .Where(j => j.Id == JobId)
                .Include(j => j.Connection)
                .FirstOrDefault();
            }
            catch (Exception ex)
            {
                var message = $"Erro ao tentar obter definições da Job de Id:{JobId} no Servidor Cosmos Pro.";
                Log.Logger.Error(ex, message);
                throw new JobExecutionException(message, ex);
            }

            if (JobConfig == null)
            {
                var message = $"Job de Id:{JobId} não encontrada no Servidor Cosmos Pro.";
                Log.Logger.Error(message);
                throw new JobExecutionException(message);
            }

            // The job must belong to the agent whose token is stored on this machine, and the
            // agent must still be bound to this host. A job moved to another agent or host
            // therefore stops running here, even before the scheduler job removes its schedule.
            if (JobConfig.IntegrationDataAgent.Token != AgentToken)
            {
                var message = $"Job de Id:{JobId} não configurada para este agente.";
                Log.Logger.Error(message);
                throw new JobExecutionException(message);
            }

            var IntegrationDataAgent = ValidateCosmosAgentTokenResult.IntegrationDataAgent;

            if (HostToken != IntegrationDataAgent.HostToken)
            {
                var message = $"Agente configurado para a Job com Id : {JobId} não corresponde mais a esse host.";
                Log.Logger.Error(message);
                throw new JobExecutionException(message);
            }

            // Saved before any work, so LastExecutionTime records every attempt that passes
            // validation. LastSuccessExecutionTime is written only at the very end.
            JobConfig.LastExecutionTime = DateTimeOffset.UtcNow;

            try
            {
                await _CosmosProTenantDatabase.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                var message = $"Erro ao Atualizar Status de Execução da Job de Id:{JobId} no Servidor Cosmos Pro.";
                Log.Logger.Error(ex, message);
                throw new JobExecutionException(message, ex);
            }

            var JobScript = JobConfig.JobScript;
            var JobConnection = JobConfig.Connection;

            DataRow ScriptRemoteVariables;

            try
            {
                // Returns null when there is no pre-extraction script or it yields no row. In that
                // case AddSQLParameters leaves the extraction command without parameters.
                ScriptRemoteVariables = await GetScriptRemoteVariables(JobScript);
            }
            catch (Exception ex)
            {
                var message = "Erro ao executar comando remoto para definição de valores de parametros para consulta Local.";
                Log.Logger.Error(ex, message);
                throw new JobExecutionException(message, ex);
            }

            // The provider is chosen by the connection's ServiceType. It is kept in a field
            // because GetScriptCreateExtractedDataTempTable needs it to map the result schema to
            // an SMO table.
            _RelationalDbProvider = _RelationalDbProviderFactory.Create(JobConnection.ServiceType);

            var ExtractedDataTable = new DataTable("Data");

            DataTable ResultTableSchema;
            // The local connection is disposed at the end of this block. By then every row is
            // already held in ExtractedDataTable, so the tenant steps below do not depend on it.
            using (var RelationalDbConn = _RelationalDbProvider.CreateConnection(JobConnection.HostName, JobConnection.ServicePort, JobConnection.InitialCatalog, JobConnection.User, JobConnection.Password))
            {
                using var ExtractionCommand = _RelationalDbProvider.CreateDbCommand(JobScript.SqlextractionData);
                ExtractionCommand.Connection = RelationalDbConn;

                // Parameters are named exactly as the pre-extraction result columns. For example,
                // columns StartDate and EndDate give two parameters with those names, and the
                // extraction SQL must refer to them in the provider's parameter syntax.
                AddSQLParameters(ExtractionCommand, ScriptRemoteVariables);

                try
                {
                    await RelationalDbConn.OpenAsync();
                }
                catch (Exception ex)
                {
                    var message = "Erro ao tentar abrir conexão com Serviço de Dados Local.";
                    Log.Logger.Error(ex, message);
                    throw new JobExecutionException(message, ex);
                }


                try
                {
                    using var reader = await ExtractionCommand.ExecuteReaderAsync();
                    // The schema is taken before Load, because Load reads the reader through to
                    // its end.
                    ResultTableSchema = _RelationalDbProvider.GetSchemaTable(reader);
                    ExtractedDataTable.Load(reader);
                    // The GUID name is the token that GetScriptCreateExtractedDataTempTable later
                    // replaces with #Data.
                    ResultTableSchema.TableName = ExecutionGuid.ToString();
                }
                catch (Exception ex)
                {
                    var message = "Erro ao Executar Comando de Extração de dados Local.";
                    Log.Logger.Error(ex, message);
                    throw new JobExecutionException(message, ex);
                }
            }

            string ScriptCreateTempTable;

            try
            {
                ScriptCreateTempTable = GetScriptCreateExtractedDataTempTable(Tenant, ResultTableSchema);
            }
            catch (Exception ex)
            {
                var message = "Erro ao definir layout da Tabela temporária #Data.";
                Log.Logger.Error(ex, message);
                throw new JobExecutionException(message, ex);
            }

            await Console.Out.WriteLineAsync(ScriptCreateTempTable);
            // One open connection is used to create #Data, bulk-copy into it and run the
            // format-and-save script. A # table in SQL Server is local to the session that created
            // it, so the three steps must share this connection, and #Data is dropped when it
            // closes.
            using (var TenantDbDirectConnection = _SQLServerConnectionTenantFactory.Create(Tenant))
            {                
                try
                {
                    await TenantDbDirectConnection.OpenAsync();
                }
                catch (Exception ex)
                {
                    var message = "Erro ao tentar abrir a conexão direta com Serviço de Dados do Inquilino do Portal Cosmos Pro.";
                    Log.Logger.Error(ex, message);
                    throw new JobExecutionException(message, ex);
                }                
                using var CreateTempTableCommand = TenantDbDirectConnection.CreateCommand();
                {
                    CreateTempTableCommand.CommandText = ScriptCreateTempTable;
                    try
                    {
                        await CreateTempTableCommand.ExecuteNonQueryAsync();
                    }
                    catch (Exception ex)
                    {
                        var message = "Erro ao tentar criar remotamente tabela #Data para armazenamento temporário dos dados extraidos do Serviço de dados Local.";
                        Log.Logger.Error(ex, message);
                        throw new JobExecutionException(message, ex);
                    }
                    try
                    {
                        // The bulk insert runs outside the transaction. Only the format-and-save
                        // script below can be rolled back.
                        InsertDataOnServer(TenantDbDirectConnection, ExtractedDataTable);
                    }
                    catch (Exception ex)
                    {
                        var message = "Erro ao tentar Inserir dados extraidos na Tabela temporária #Data remota.";
                        Log.Logger.Error(ex, message);
                        throw new JobExecutionException(message, ex);
                    }
                    // The transaction covers only TsqlformatAndSaveData. A failure rolls it back
                    // and rethrows, so Commit is reached only after the script succeeds.
                    using (var DbTenantTransaction = TenantDbDirectConnection.BeginTransaction())
                    {
                        using var TSQLFormatAndSaveDataCommand = TenantDbDirectConnection.CreateCommand();
                        TSQLFormatAndSaveDataCommand.Transaction = DbTenantTransaction;
                        TSQLFormatAndSaveDataCommand.CommandText = JobScript.TsqlformatAndSaveData;
                        try
                        {
                            await TSQLFormatAndSaveDataCommand.ExecuteNonQueryAsync();

                        }
                        catch (Exception ex)
                        {
                            if (TSQLFormatAndSaveDataCommand.Transaction != null) DbTenantTransaction.Rollback();
                            var message = "Erro ao tentar Executar Procedimento de Processameto Remoto dos dados Extraidos.";
                            Log.Logger.Error(ex, message);
                            throw new JobExecutionException(message, ex);
                        }
                        DbTenantTransaction.Commit();
                    }
                }
            }

            // Reached only when extraction, load and the transactional script have all succeeded.
            // It is saved through the same tenant context as LastExecutionTime.
            JobConfig.LastSuccessExecutionTime = DateTimeOffset.UtcNow;

            try
            {
                await _CosmosProTenantDatabase.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                var message = $"Erro ao Atualizar Status de Execução com Sucesso da Job de Id:{JobId} no Servidor Cosmos Pro.";
                Log.Logger.Error(ex, message);
                throw new JobExecutionException(message, ex);
            }
        }
        /// <summary>
        /// Runs TsqlpreExtractionDataVariables on the connection underneath the tenant EF context,
        /// opening it here, and returns its single row. An empty or null script, or zero rows,
        /// gives null. Two or more rows throw, so the script must produce at most one row of
        /// parameter values.
        /// </summary>
        private async Task<DataRow> GetScriptRemoteVariables(CosmosProDataModel.Entities.Tenant.IntegrationDataAgentScripts JobScript)
        {
            DataTable parametersTable = new();
            if (!string.IsNullOrEmpty(JobScript.TsqlpreExtractionDataVariables))
            {
                SqlConnection sqlHostDbConn = _CosmosProTenantDatabase.Database.GetDbConnection() as SqlConnection;
                using var InitialParametersCommand = sqlHostDbConn.CreateCommand();
                InitialParametersCommand.CommandText = JobScript.TsqlpreExtractionDataVariables;
                try
                {
                    await sqlHostDbConn.OpenAsync();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                SqlDataReader reader = null;
                try
                {
                    reader = await InitialParametersCommand.ExecuteReaderAsync();
                    parametersTable.Load(reader);
                }
                catch (Exception ex)
                {
                    reader?.Close();
                    throw ex;
                }
                reader.Close();
                // For example, zero rows returns null, one row returns that row, and two rows
                // throw before anything is returned.
                if (parametersTable.Rows.Count > 1)
                {
                    throw new Exception("Mais de uma linha retornada na execução da Instrução.");
                }
            }
            return parametersTable.Rows.Count > 0 ? parametersTable.Rows[0] : null;
        }
        /// <summary>
        /// Adds one parameter per column of the row's table and copies that column's value into it.
        /// A null row leaves the command unchanged.
        /// </summary>
        private void AddSQLParameters(DbCommand Command, DataRow dataRow)
        {
            if (dataRow == null) return;

            foreach (DataColumn column in dataRow.Table.Columns)
            {
                var parameter = Command.CreateParameter();
                parameter.ParameterName = column.ColumnName;
                parameter.Value = dataRow[column];
                Command.Parameters.Add(parameter);
            }
        }
        /// <summary>
        /// Builds an SMO Server for the tenant and finds its database by the connection's database
        /// name. The provider turns the result schema into an SMO Table named after the schema
        /// table. The statements from Script() are concatenated with no separator between them, and
        /// every occurrence of the GUID table name is replaced with #Data. This yields the CREATE
        /// TABLE text run on the direct tenant connection.
        /// </summary>
        private string GetScriptCreateExtractedDataTempTable(Tenant tenant, DataTable QuerySchemaTable)
        {
            string QueryReturnStructureProposalScript = "";
            var ServerSql = _SqlServerSmoServerFactory.Create(tenant);

            Database TenantDatabase = ServerSql.Databases[ServerSql.ConnectionContext.DatabaseName];

            Table TemporaryGeneralDataTable;
            try
            {
                TemporaryGeneralDataTable = _RelationalDbProvider.GetSmoTable(TenantDatabase, QuerySchemaTable, QuerySchemaTable.TableName);
            }
            catch (Exception ex) { throw ex; }

            foreach (var script in TemporaryGeneralDataTable.Script())
            {
                QueryReturnStructureProposalScript += script;
            }
            // A GUID is used as the table name so that this replace hits only the table name and
            // not column names or types.
            QueryReturnStructureProposalScript = QueryReturnStructureProposalScript.Replace(QuerySchemaTable.TableName, "#Data");

            return QueryReturnStructureProposalScript;
        }
        /// <summary>
        /// With no column mappings, SqlBulkCopy matches columns by ordinal. The DataTable and #Data
        /// both come from the same reader schema, so their column order lines up. It must run on
        /// the connection that created #Data.
        /// </summary>
        private void InsertDataOnServer(SqlConnection connection, DataTable ExtractedDataTable)
        {
            using var sqlBulk = new SqlBulkCopy(connection)
            {
                DestinationTableName = "#Data"
            };
            sqlBulk.WriteToServer(ExtractedDataTable);
        }
    }
}
