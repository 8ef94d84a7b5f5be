/*
 * Maps the access-token entity onto the dic.CompanyAccessTokens table, setting its indexes, column
 * names, numeric type and the SQL defaults the database fills in on insert.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CosmosProDataModel.Entities.Central;
using System;

namespace CosmosProDataAccess.Entities.Mappings.Central
{
    public class CompanyAccessTokensMap
        : IEntityTypeConfiguration<CompanyAccessToken>
    {
        public void Configure(EntityTypeBuilder<CompanyAccessToken> builder)
        {
            builder.ToTable("CompanyAccessTokens", "dic");

            // This index is not unique, so one company may hold several token rows.
            builder.HasIndex(e => e.CompanyId).HasName("IX_CompanyId");

            builder.HasIndex(e => e.Guid)
                .HasName("IX_Guid")
                .IsUnique();

            // EF leaves out of an INSERT any property that still holds its CLR default, so here
            // and for the other HasDefaultValueSql columns the SQL default applies whenever the
            // value was left at that default.
            builder.Property(e => e.Ativo)
                .IsRequired()
                .HasColumnName("ativo")
                .HasDefaultValueSql("((1))");

            // decimal(15, 0) holds whole numbers of up to 15 digits with no fractional part.
            builder.Property(e => e.CompanyId).HasColumnType("decimal(15, 0)");

            builder.Property(e => e.CreatedUtc).HasDefaultValueSql("(getutcdate())");

            builder.Property(e => e.Description)
                .IsRequired()
                .HasDefaultValueSql("('')");

            builder.Property(e => e.Guid).HasDefaultValueSql("(newid())");

            builder.Property(e => e.Name)
                .IsRequired()
                .HasDefaultValueSql("('')");

            builder.Property(e => e.RowVersion).IsRequired().IsRowVersion();

            builder.Property(e => e.Token)
                .HasColumnName("token")
                .HasDefaultValueSql("(newid())");

            builder.Property(e => e.Vencimento)
                .HasColumnName("vencimento")
                .HasDefaultValueSql("(datetime2fromparts((9999),(12),(31),(0),(0),(0),(0),(0)))");

        }
    }
}
