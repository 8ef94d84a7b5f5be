/*
 * Enums with explicit values. RelationalDbServiceType starts at 1, so its default 0 is unnamed,
 * while both status enums name 0.
 */
namespace CosmosProDataModel.Enums.Tenant
{
    public enum RelationalDbServiceType
    {
        SqlServer = 1,
        Oracle = 2,
        Postgres = 3,
        Mysql = 4
    }

    public enum IntegrationDataAgentStatus
    {
        PendenteAtivacao = 0,
        Ativado = 1
    }

    public enum IntegrationDataAgentJobExecutionStatus
    {
        Indefinido = 0,
        Falha = 1,
        Sucesso = 2
    }
}
