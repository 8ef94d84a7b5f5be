/*
 * Scheduled job joining three parents by id and navigation: agent, connection and script. It keeps
 * a cron text, a time window, an active flag, the last execution outcome and timestamps, and owns
 * its execution records.
 */
using CosmosProDataModel.Enums.Tenant;
using System;
using System.Collections.Generic;

namespace CosmosProDataModel.Entities.Tenant
{
    public class IntegrationDataAgentJob
    {
        /// <summary>
        /// Starts the execution collection empty so runs can be attached to a new job directly.
        /// </summary>
        public IntegrationDataAgentJob()
        {
            IntegrationDataAgentJobExecution = new HashSet<IntegrationDataAgentJobExecution>();
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public int IntegrationDataAgentId { get; set; }
        public string Description { get; set; }
        public Guid Guid { get; set; }
        public DateTimeOffset CreatedUtc { get; set; }
        public byte[] RowVersion { get; set; }
        public int ConnectionId { get; set; }
        public int JobScriptId { get; set; }
        /// <summary>
        /// Plain text. Nothing in this class parses or checks the cron expression.
        /// </summary>
        public string CronSchedule { get; set; }
        public DateTimeOffset StartTime { get; set; }
        /// <summary>
        /// Nullable, while StartTime always holds a value.
        /// </summary>
        public DateTimeOffset? EndTime { get; set; }
        /// <summary>
        /// Nullable bool, so it can be true, false or unset.
        /// </summary>
        public bool? Active { get; set; }
        /// <summary>
        /// Defaults to 0, which is Indefinido, so a newly created job starts in that state.
        /// </summary>
        public IntegrationDataAgentJobExecutionStatus ExacutionStatus { get; set; }
        /// <summary>
        /// Both times are nullable and are set independently, so the success time can be older than
        /// the last execution time.
        /// </summary>
        public DateTimeOffset? LastExecutionTime { get; set; }
        public DateTimeOffset? LastSuccessExecutionTime { get; set; }

        public virtual IntegrationDataAgentDbConnection Connection { get; set; }
        public virtual IntegrationDataAgent IntegrationDataAgent { get; set; }
        public virtual IntegrationDataAgentScripts JobScript { get; set; }
        public virtual ICollection<IntegrationDataAgentJobExecution> IntegrationDataAgentJobExecution { get; set; }
    }
}
