/*
 * Prepares one tenant's database. With the current tenant switched to tenantId, each registered
 * ISaasDbSchemaMigrator runs in order, and then the data seeder runs with a context carrying the
 * same id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Weltenex.Saas.Data;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.MultiTenancy;

namespace Weltenex.Saas.DbConnect
{
    public class MireRoDbMigratorManagement : IMireRoDbMigratorManagement, ITransientDependency
    {
        private readonly IEnumerable<ISaasDbSchemaMigrator> _dbSchemaMigrators;
        private readonly IDataSeeder _dataSeeder;
        private readonly ICurrentTenant _currentTenant;

        public MireRoDbMigratorManagement(IEnumerable<ISaasDbSchemaMigrator> dbSchemaMigrators, IDataSeeder dataSeeder, ICurrentTenant currentTenant)
        {
            _dbSchemaMigrators = dbSchemaMigrators;
            _dataSeeder = dataSeeder;
            _currentTenant = currentTenant;
        }

        public async Task DbMigrator(Guid tenantId)
        {
            // The migrators resolve their connection for the current tenant, so they must run
            // inside this scope. Disposing the scope restores the previous tenant.
            using (_currentTenant.Change(tenantId))
            {
                foreach (var migrator in _dbSchemaMigrators)
                {
                    await migrator.MigrateAsync();
                }
                // Seeding comes after every migration, so the tables already exist when it runs.
                await _dataSeeder.SeedAsync(new DataSeedContext(tenantId));
            }
        }
    }
}
