/*
 * Maps agent job executions to Cosmos.IntegrationDataAgentJobExecutions; each row is linked to its
 * job through JobId and is listed in the job's IntegrationDataAgentJobExecution collection.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CosmosProDataModel.Entities.Tenant;
using System;

namespace CosmosProDataAccess.Entities.Mappings.Tenant
{
    public class IntegrationDataAgentJobExecutionMap
        : IEntityTypeConfiguration<IntegrationDataAgentJobExecution>
    {
        public void Configure(EntityTypeBuilder<IntegrationDataAgentJobExecution> builder)
        {
            builder.ToTable("IntegrationDataAgentJobExecutions", "Cosmos");

            // CreatedUtc is filled from the server's UTC clock when it is left unset.
            builder.Property(e => e.CreatedUtc).HasDefaultValueSql("(getutcdate())");

            builder.Property(e => e.Guid).HasDefaultValueSql("(newid())");

            // LogText is required but has no maximum length, so it maps to an unbounded string
            // column.
            builder.Property(e => e.LogText).IsRequired();

            builder.Property(e => e.RowVersion).IsRequired().IsRowVersion();

            builder.HasOne(d => d.Job)
                .WithMany(p => p.IntegrationDataAgentJobExecution)
                .HasForeignKey(d => d.JobId)
                .HasConstraintName("FK_Cosmos.IntegrationDataAgentJobExecution_Cosmos.IntegrationDataAgentJob_JobId");
        }
    }
}
