/*
 * Maps agent database-connection rows to Cosmos.IntegrationDataAgentDbConnections, setting column
 * lengths, a name that is unique within each agent and the link to the owning agent, whose
 * IntegrationDataAgentDbConnections collection lists these rows.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CosmosProDataModel.Entities.Tenant;
using System;

namespace CosmosProDataAccess.Entities.Mappings.Tenant
{
    public class IntegrationDataAgentDbConnectionMap
        : IEntityTypeConfiguration<IntegrationDataAgentDbConnection>
    {
        public void Configure(EntityTypeBuilder<IntegrationDataAgentDbConnection> builder)
        {
            builder.ToTable("IntegrationDataAgentDbConnections", "Cosmos");

            // Two connections may share a Name only if they belong to different agents; inserting
            // a second "Main" under the same agent fails at the database.
            builder.HasIndex(e => new { e.Name, e.IntegrationDataAgentId })
                .HasName("UQ_IntegrationDataAgentDbConnection_Name")
                .IsUnique();

            builder.Property(e => e.CreatedUtc).HasDefaultValueSql("(getutcdate())");

            builder.Property(e => e.Description)
                .IsRequired()
                .HasMaxLength(510);

            builder.Property(e => e.Guid).HasDefaultValueSql("(newid())");

            builder.Property(e => e.InitialCatalog)
                .IsRequired()
                .HasMaxLength(128);

            builder.Property(e => e.Name)
                .IsRequired()
                .HasMaxLength(255);

            builder.Property(e => e.HostName)
                .IsRequired()
                .HasMaxLength(255);

            builder.Property(e => e.Password)
                .IsRequired()
                .HasMaxLength(255);

            // The database regenerates this value on each write, and saving with a stale value
            // makes EF throw a concurrency exception.
            builder.Property(e => e.RowVersion).IsRequired().IsRowVersion();

            builder.Property(e => e.User)
                .IsRequired()
                .HasMaxLength(128);

            // No OnDelete is set here, so EF's convention chooses the delete behaviour from
            // whether IntegrationDataAgentId is nullable.
            builder.HasOne(d => d.IntegrationDataAgent)
                .WithMany(p => p.IntegrationDataAgentDbConnections)
                .HasForeignKey(d => d.IntegrationDataAgentId)
                .HasConstraintName("FK_Cosmos.IntegrationDataAgentDbConnection_Cosmos.IntegrationDataAgent_IntegrationDataAgentId");
        }
    }
}
