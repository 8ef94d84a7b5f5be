using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CosmosProDataModel.Entities.Central;

namespace CosmosProDataAccess.Entities.Mappings.Central
{
    /// <summary>
    /// Tenant is configured entirely by EF Core conventions; this map adds nothing.
    /// </summary>
    public class TenantMap
        : IEntityTypeConfiguration<Tenant>
    {
        void IEntityTypeConfiguration<Tenant>.Configure(EntityTypeBuilder<Tenant> builder)
        {
        }
    }
}
