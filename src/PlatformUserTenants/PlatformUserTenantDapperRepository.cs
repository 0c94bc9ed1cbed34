/*
 * Reads PlatformUserTenants rows with Dapper over a connection from SaasDbConnectionProvider,
 * which resolves the current tenant's Default database. Columns map by name onto
 * PlatformUserTenant, and Guid columns are parsed from TEXT by the provider's handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Weltenex.Saas.Data;
using Volo.Abp.DependencyInjection;

namespace Weltenex.Saas.PlatformUserTenants
{
    /// <summary>
    /// PlatformUserTenants of the host database; called with no current tenant.
    /// </summary>
    public class PlatformUserTenantDapperRepository : IPlatformUserTenantDapperRepository, ITransientDependency
    {
        private readonly SaasDbConnectionProvider _connectionProvider;

        public PlatformUserTenantDapperRepository(SaasDbConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }

        public async Task<List<PlatformUserTenant>> GetTenantsOfUserIdAsync(Guid platformUserId)
        {
            using var connection = await _connectionProvider.OpenAsync();
            // The id is bound from the anonymous object as TEXT, and an id with no rows gives an
            // empty list. The connection is disposed when the method returns.
            return (await connection.QueryAsync<PlatformUserTenant>("SELECT * FROM PlatformUserTenants WHERE PlatformUserId = @platformUserId", new { platformUserId })).ToList();
        }
    }
}
