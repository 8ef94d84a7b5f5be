/*
 * Maps integration data agents to Cosmos.IntegrationDataAgents, making Name unique across the
 * whole table and letting the database supply CreatedUtc, Guid and Token on insert.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CosmosProDataModel.Entities.Tenant;
using System;

namespace CosmosProDataAccess.Entities.Mappings.Tenant
{
    public class IntegrationDataAgentMap
        : IEntityTypeConfiguration<IntegrationDataAgent>
    {
        public void Configure(EntityTypeBuilder<IntegrationDataAgent> builder)
        {
            builder.ToTable("IntegrationDataAgents", "Cosmos");

            builder.HasIndex(e => e.Name)
                .HasName("UQ_IntegrationDataAgent_Name")
                .IsUnique();

            builder.Property(e => e.CreatedUtc).HasDefaultValueSql("(getutcdate())");

            builder.Property(e => e.Description)
                .IsRequired()
                .HasMaxLength(510);

            builder.Property(e => e.Guid).HasDefaultValueSql("(newid())");

            builder.Property(e => e.Name)
                .IsRequired()
                .HasMaxLength(256);

            builder.Property(e => e.RowVersion).IsRequired().IsRowVersion();

            // Token gets a fresh newid() only when no value is provided, while HostToken has no
            // default and must be given.
            builder.Property(e => e.Token).HasDefaultValueSql("(newid())");

            builder.Property(e => e.HostToken)
                .IsRequired();

            // IsRequired(false) makes this a nullable column of up to 255 characters, so an agent
            // without this value is still valid.
            builder.Property(e => e.AgentVersionLastSignOfLife)
                .HasMaxLength(255)
                .IsRequired(false);

        }
    }
}
