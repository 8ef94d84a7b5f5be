/*
 * Connection settings for one agent. It links back through IntegrationDataAgentId and its
 * navigation, and jobs reference it through ConnectionId.
 */
using CosmosProDataModel.Enums.Tenant;
using System;
using System.Collections.Generic;

namespace CosmosProDataModel.Entities.Tenant
{
    public class IntegrationDataAgentDbConnection
    {
        /// <summary>
        /// Starts the job collection empty, so new instances need no null check before adding.
        /// </summary>
        public IntegrationDataAgentDbConnection()
        {
            IntegrationDataAgentJob = new HashSet<IntegrationDataAgentJob>();
        }

        public int Id { get; set; }
        public int IntegrationDataAgentId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The enum has no member at 0. A new instance therefore holds default value 0, which names
        /// no service type until one is set.
        /// </summary>
        public RelationalDbServiceType ServiceType { get; set; }
        public string HostName { get; set; }
        public string InitialCatalog { get; set; }
        /// <summary>
        /// Stored as an int. Range checking is not done here.
        /// </summary>
        public int ServicePort { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public Guid Guid { get; set; }
        public DateTimeOffset CreatedUtc { get; set; }
        public byte[] RowVersion { get; set; }

        public virtual IntegrationDataAgent IntegrationDataAgent { get; set; }
        public virtual ICollection<IntegrationDataAgentJob> IntegrationDataAgentJob { get; set; }
    }
}
