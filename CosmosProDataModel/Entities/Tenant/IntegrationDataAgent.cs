/*
 * Root of the tenant integration graph. An agent owns database connections and jobs through two
 * navigation collections. It is the only class in that graph deriving from URF's trackable Entity.
 */
using System;
using System.Collections.Generic;

namespace CosmosProDataModel.Entities.Tenant
{
    public class IntegrationDataAgent : URF.Core.EF.Trackable.Entity
    {
        /// <summary>
        /// Both collections start as empty HashSets, so children can be added to a new agent
        /// without null checks. These classes do not override Equals, so adding the same instance
        /// twice keeps one copy.
        /// </summary>
        public IntegrationDataAgent()
        {
            IntegrationDataAgentDbConnections = new HashSet<IntegrationDataAgentDbConnection>();
            IntegrationDataAgentJobs = new HashSet<IntegrationDataAgentJob>();
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid Guid { get; set; }
        public DateTimeOffset CreatedUtc { get; set; }
        public byte[] RowVersion { get; set; }
        public Guid Token { get; set; }
        /// <summary>
        /// Plain int. IntegrationDataAgentStatus values 0 and 1 need an explicit cast, and any
        /// other integer is also accepted.
        /// </summary>
        public int Status { get; set; }
        public Guid HostToken { get; set; }
        /// <summary>
        /// Nullable, so it can be empty while the version string beside it is null.
        /// </summary>
        public DateTimeOffset? TimeLastSignOfLife { get; set; }
        public string AgentVersionLastSignOfLife { get; set; }

        public virtual ICollection<IntegrationDataAgentDbConnection> IntegrationDataAgentDbConnections { get; set; }
        public virtual ICollection<IntegrationDataAgentJob> IntegrationDataAgentJobs { get; set; }
    }
}
