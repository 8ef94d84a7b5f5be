using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CosmosProDataModel.Entities.Central;

namespace CosmosProDataAccess.Entities.Mappings.Central
{
    using Tenant = CosmosProDataModel.Entities.Central.Tenant;

    /// <summary>
    /// Tenant is keyless; its columns follow EF Core conventions.
    /// </summary>
    public class TenantMap
        : IEntityTypeConfiguration<Tenant>
    {
        void IEntityTypeConfiguration<Tenant>.Configure(EntityTypeBuilder<Tenant> builder)
        {
            builder.HasNoKey();
        }
    }
}
