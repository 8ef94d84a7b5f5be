/*
 * Declares a status enum with three members and implicit values starting at zero.
 */
namespace CosmosProDataModel.Enums.Tenant
{
    public enum IntegrationDataAgentExecutionStatus
    {
        /// <summary>
        /// Being first, this is zero and so the default.
        /// </summary>
        Indefinido,
        Falha,
        Sucesso
    }
}
