/*
 * Script set tied to one database service type and stored as three text fields. Jobs reference it
 * by JobScriptId. The class holds the script text only and does not run it.
 */
using CosmosProDataModel.Enums.Tenant;
using System;
using System.Collections.Generic;

namespace CosmosProDataModel.Entities.Tenant
{
    public class IntegrationDataAgentScripts
    {
        /// <summary>
        /// Starts the job collection empty so jobs can be attached before saving.
        /// </summary>
        public IntegrationDataAgentScripts()
        {
            IntegrationDataAgentJob = new HashSet<IntegrationDataAgentJob>();
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Defaults to 0, which names no RelationalDbServiceType member.
        /// </summary>
        public RelationalDbServiceType SqlScriptServiceType { get; set; }
        public string TsqlpreExtractionDataVariables { get; set; }
        public string SqlextractionData { get; set; }
        public string TsqlformatAndSaveData { get; set; }
        public Guid Guid { get; set; }
        public DateTimeOffset CreatedUtc { get; set; }
        public byte[] RowVersion { get; set; }

        public virtual ICollection<IntegrationDataAgentJob> IntegrationDataAgentJob { get; set; }
    }
}
