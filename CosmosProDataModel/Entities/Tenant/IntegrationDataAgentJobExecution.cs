/*
 * One recorded run of a job, linked by JobId and the Job navigation. It holds log text, parameter
 * text and a status.
 */
using System;

namespace CosmosProDataModel.Entities.Tenant
{
    public class IntegrationDataAgentJobExecution
    {
        public int Id { get; set; }
        public int JobId { get; set; }
        public string LogText { get; set; }
        /// <summary>
        /// Plain int, unlike the enum status held on the job.
        /// </summary>
        public int Status { get; set; }
        public string ExecutionParameters { get; set; }
        public Guid Guid { get; set; }
        public DateTimeOffset CreatedUtc { get; set; }
        public byte[] RowVersion { get; set; }

        public virtual IntegrationDataAgentJob Job { get; set; }
    }
}
