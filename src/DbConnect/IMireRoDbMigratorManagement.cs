using System;
using System.Threading.Tasks;

namespace Weltenex.Saas.DbConnect
{
    public interface IMireRoDbMigratorManagement
    {
        /// <summary>
        /// Runs every schema migrator and the data seeder inside the tenant.
        /// </summary>
        Task DbMigrator(Guid tenantId);
    }
}
