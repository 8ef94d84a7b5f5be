/*
 * Maps scheduled agent jobs to Cosmos.IntegrationDataAgentJobs and ties each job to three rows:
 * the agent that owns it, the database connection it uses and the script it runs. Job names are
 * unique within each agent, and the cron schedule is kept as required text of up to 510
 * characters.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CosmosProDataModel.Entities.Tenant;
using System;
using CosmosProDataModel.Enums.Tenant;

namespace CosmosProDataAccess.Entities.Mappings.Tenant
{
    public class IntegrationDataAgentJobMap
        : IEntityTypeConfiguration<IntegrationDataAgentJob>
    {
        public void Configure(EntityTypeBuilder<IntegrationDataAgentJob> builder)
        {
            builder.ToTable("IntegrationDataAgentJobs", "Cosmos");

            builder.HasIndex(e => new { e.Name, e.IntegrationDataAgentId })
                .HasName("UQ_IntegrationDataAgentJob_Name")
                .IsUnique();

            builder.Property(e => e.Active)
                .IsRequired()
                .HasDefaultValueSql("((1))");

            builder.Property(e => e.CreatedUtc).HasDefaultValueSql("(getutcdate())");

            builder.Property(e => e.CronSchedule)
                .IsRequired()
                .HasMaxLength(510);

            builder.Property(e => e.Description)
                .IsRequired()
                .HasMaxLength(510);

            builder.Property(e => e.Guid).HasDefaultValueSql("(newid())");

            builder.Property(e => e.Name)
                .IsRequired()
                .HasMaxLength(256);

            builder.Property(e => e.RowVersion).IsRequired().IsRowVersion();

            // StartTime defaults to the server's local clock through getdate(), unlike the UTC
            // default used for CreatedUtc.
            builder.Property(e => e.StartTime).HasDefaultValueSql("(getdate())");
            builder.Property(e => e.ExacutionStatus).IsRequired();

            // ClientSetNull adds no cascade in the database. When a connection is deleted, EF sets
            // ConnectionId to null only on the jobs it is tracking, so any untracked job that
            // still references the connection makes the delete fail on the foreign key.
            builder.HasOne(d => d.Connection)
                .WithMany(p => p.IntegrationDataAgentJob)
                .HasForeignKey(d => d.ConnectionId)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_Cosmos.IntegrationDataAgentJob_Cosmos.IntegrationDataAgentDbConnection_ConnectionId");

            builder.HasOne(d => d.IntegrationDataAgent)
                .WithMany(p => p.IntegrationDataAgentJobs)
                .HasForeignKey(d => d.IntegrationDataAgentId)
                .HasConstraintName("FK_Cosmos.IntegrationDataAgentJob_Cosmos.IntegrationDataAgent_IntegrationDataAgentId");

            // The same delete rule as for Connection applies to the job's script.
            builder.HasOne(d => d.JobScript)
                .WithMany(p => p.IntegrationDataAgentJob)
                .HasForeignKey(d => d.JobScriptId)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("FK_Cosmos.IntegrationDataAgentJob_Cosmos.IntegrationDataAgentScripts_JobScriptId");
        }
    }
}
