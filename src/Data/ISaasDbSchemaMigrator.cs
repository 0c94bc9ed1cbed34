using System.Threading.Tasks;

namespace Weltenex.Saas.Data
{
    /// <summary>
    /// Brings the current tenant's database up to the project's schema.
    /// </summary>
    public interface ISaasDbSchemaMigrator
    {
        Task MigrateAsync();
    }
}
