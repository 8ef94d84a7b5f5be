/*
 * Choices for how Config sets up the agent; Voltar has no Description, so the menu lists it as
 * 'Voltar'.
 */
using System.ComponentModel;

namespace CosmosProIntegrationDataAgent.ConsoleApp.Enums
{
    public enum ConfigTypeOptions
    {
        [Description("Cadastrar novo Agente")]
        ConfigurarAgenteNovo = 1,
        [Description("Cadastrar Agente com Token")]
        ConfigurarAgentPreCadastrado = 2,
        Voltar = 3,
    }
}
