/*
 * Checks that a host-level platform user gets one row per linked tenant, with the tenant's name,
 * tenancy name and the linked user's name. Links are written straight into the PlatformUserTenants
 * table of host.db with Dapper, one per tenant. One link points to a tenant id that was never
 * created, and that row must come back with null names. Inside a tenant the same call must be
 * refused.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Microsoft.Data.Sqlite;
using Weltenex.Saas.PlatformUserTenants;
using Volo.Abp;
using Volo.Abp.Identity;
using Xunit;

namespace Weltenex.Saas.Tests
{
    public class PlatformUserTenantTests : SaasTestBase
    {
        [Fact]
        public async Task A_host_user_gets_its_tenants_with_names_and_is_refused_inside_a_tenant()
        {
            var platformUserId = Guid.NewGuid();
            var first = await NewTenantAsync();
            var second = await NewTenantAsync();
            var goneTenantId = Guid.NewGuid();
            // The link table lives in the host database, so rows go in over a raw SQLite
            // connection rather than a repository.
            using var connection = new SqliteConnection($"Data Source={DbFolder}/host.db");
            foreach (var (tenantId, name) in new[] { (first.Id, "Ann"), (second.Id, "Bob"), (goneTenantId, "Cy") })
            {
                // Each user is inserted with the tenant switched to its id; the third id was never
                // created as a tenant.
                using (InTenant(tenantId))
                {
                    var user = await Get<IIdentityUserRepository>().InsertAsync(new IdentityUser { UserName = name.ToLower(), Name = name });
                    // The positional VALUES list relies on the column order Id, PlatformUserId,
                    // TenantId, UserId; Guids are passed as strings.
                    await connection.ExecuteAsync("INSERT INTO PlatformUserTenants VALUES (@Id, @PlatformUserId, @TenantId, @UserId)",
                        new { Id = Guid.NewGuid().ToString(), PlatformUserId = platformUserId.ToString(), TenantId = tenantId.ToString(), UserId = user.Id.ToString() });
                }
            }
            var service = Get<IPlatformUserTenantAppService>();
            using var signedIn = SignIn(platformUserId);

            var tenants = (await service.GetAllAsync()).ToDictionary(t => t.TenantId);
            Assert.Equal((first.Name, "Tenancy", "Ann"), (tenants[first.Id].TenantName, tenants[first.Id].TenancyName, tenants[first.Id].UserName));
            Assert.Equal((second.Name, "Bob"), (tenants[second.Id].TenantName, tenants[second.Id].UserName));
            // A link to a tenant that was never created is still returned, with both names null.
            Assert.Equal((null, null), (tenants[goneTenantId].TenantName, tenants[goneTenantId].UserName));

            using (InTenant(first.Id))
            {
                await Assert.ThrowsAsync<UserFriendlyException>(() => service.GetAllAsync());
            }
        }
    }
}
