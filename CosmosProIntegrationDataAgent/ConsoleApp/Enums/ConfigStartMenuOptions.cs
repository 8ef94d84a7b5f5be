/*
 * Numbered start-menu choices; when listed by the enum menu helper, members without a Description
 * show their own name.
 */
using System.ComponentModel;

namespace CosmosProIntegrationDataAgent.ConsoleApp.Enums
{
    public enum ConfigStartMenuOptions
    {
        Configurar = 1,
        [Description("Instalar Serviço")]
        InstalarServico = 2,
        [Description("Remover Serviço")]
        RemoverServico = 3,
        Sair = 4,
        TestarCript = 5,



    }
}
