/*
 * Company access token record, deriving from the URF trackable Entity so it carries its own
 * change-tracking state. CompanyId is a decimal, the same type as Tenant.EMPRESA, and the token
 * and row identity are separate Guid values.
 */
using URF.Core.EF.Trackable;

namespace CosmosProDataModel.Entities.Central
{
    using System;
    

    public class CompanyAccessToken : Entity
    {
        public int Id { get; set; }
        public decimal CompanyId { get; set; }
        public System.Guid Token { get; set; }
        /// <summary>
        /// Nullable, so this holds three states: true, false, or no value.
        /// </summary>
        public Nullable<bool> Ativo { get; set; }
        public System.DateTimeOffset Vencimento { get; set; }
        public System.Guid Guid { get; set; }
        public System.DateTimeOffset CreatedUtc { get; set; }
        public byte[] RowVersion { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int TimeSpanInMonths { get; set; }
    }
}
