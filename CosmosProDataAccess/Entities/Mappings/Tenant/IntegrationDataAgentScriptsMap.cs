/*
 * Maps agent job scripts to Cosmos.IntegrationDataAgentScripts with a Name that is unique across
 * the whole table, required script text columns, and explicit column names where the casing of the
 * property differs from the column.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CosmosProDataModel.Entities.Tenant;
using System;

namespace CosmosProDataAccess.Entities.Mappings.Tenant
{
    public class IntegrationDataAgentScriptsMap
        : IEntityTypeConfiguration<IntegrationDataAgentScripts>
    {
        public void Configure(EntityTypeBuilder<IntegrationDataAgentScripts> builder)
        {
            builder.ToTable("IntegrationDataAgentScripts", "Cosmos");

            // Unlike jobs and connections, script names are unique across the whole table and not
            // per agent.
            builder.HasIndex(e => e.Name)
                .HasName("UQ_IntegrationDataAgentScripts_Name")
                .IsUnique();

            builder.Property(e => e.CreatedUtc).HasDefaultValueSql("(getutcdate())");

            builder.Property(e => e.Description)
                .IsRequired()
                .HasMaxLength(510);

            builder.Property(e => e.Guid).HasDefaultValueSql("(newid())");

            builder.Property(e => e.Name)
                .IsRequired()
                .HasMaxLength(256);

            // Saving with a stale row version makes EF raise a concurrency exception instead of
            // overwriting the row.
            builder.Property(e => e.RowVersion).IsRequired().IsRowVersion();

            builder.Property(e => e.SqlextractionData)
                .IsRequired()
                .HasColumnName("SQLExtractionData");

            builder.Property(e => e.SqlScriptServiceType)
                .HasColumnName("SqlScriptServiceType");

            builder.Property(e => e.TsqlformatAndSaveData)
                .IsRequired()
                .HasColumnName("TSQLFormatAndSaveData");

            // Without IsRequired, this column follows the nullability of its property type, unlike
            // the two required script columns above it.
            builder.Property(e => e.TsqlpreExtractionDataVariables)
                .HasColumnName("TSQLPreExtractionDataVariables");
        }
    }
}
