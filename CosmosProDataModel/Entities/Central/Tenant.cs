/*
 * Plain class, not derived from Entity, so it carries no trackable state. It has a decimal key and
 * string columns.
 */
namespace CosmosProDataModel.Entities.Central
{
    public class Tenant
    {
        public decimal EMPRESA { get; set; }
        public string NOME { get; set; }
        public string DESCRICAO { get; set; }
        public string IP_BANCO { get; set; }
        public string NOME_BANCO { get; set; }
        public string SENHA_BANCO { get; set; }
        public string USUARIO_BANCO { get; set; }
        /// <summary>
        /// Held as a string rather than a bool, so its type does not limit it to two values.
        /// </summary>
        public string DESATIVADO { get; set; }
    }
}
