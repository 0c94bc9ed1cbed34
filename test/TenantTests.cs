/*
 * Tests tenant management through two services: IWeltenexTenantAppService, and ITenantAppService,
 * which must resolve to MireRoTenantAppService. Each created tenant must get its own SQLite file
 * from the MultiTenancy pattern, a Data entry pointing at the shared data.db, migrated tables and
 * one seeded admin user. Creation must also raise a TenantCreatedEto carrying the admin email. The
 * tests then cover reading, paging by name filter, updates, changing and removing the default
 * connection string, and deletion. A last test checks that duplicate names are refused in create
 * and update.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Weltenex.Saas.Identity;
using Weltenex.Saas.TenantManagement;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.TenantManagement;
using Xunit;

namespace Weltenex.Saas.Tests
{
    public class TenantTests : SaasTestBase
    {
        /// <summary>
        /// Checks that two tables from the tenant migrations exist, and that a user-name filter of
        /// admin inside the tenant finds exactly one user.
        /// </summary>
        private static async Task AssertMigratedAndSeededAsync(Guid tenantId, string connectionString)
        {
            Assert.Contains("TenantOssFiles", Tables(connectionString));
            Assert.Contains("PlatformUserTenants", Tables(connectionString));
            using (InTenant(tenantId))
            {
                var admins = await Get<IWeltenexIdentityUserAppService>().GetPagedAsync(new WeltenexGetIdentityUsersInputDto { UserName = "admin" });
                Assert.Equal(1, admins.TotalCount);
            }
        }

        [Fact]
        public async Task Weltenex_service_creates_reads_pages_updates_and_deletes_a_tenant()
        {
            var service = Get<IWeltenexTenantAppService>();
            var name = NewName();
            var id = (await service.CreateAsync(new WeltenexTenantCreateDto { Name = name, TenancyName = "Acme Ltd", AdminEmailAddress = "boss@acme.example" })).Id;

            var connectionString = await service.GetDefaultConnectionStringAsync(id);
            Assert.Equal($"Data Source={DbFolder}/saas_{id}.db", connectionString);
            Assert.Equal($"Data Source={DbFolder}/data.db", (await Get<ITenantRepository>().GetAsync(id)).ConnectionStrings["Data"]);
            await AssertMigratedAndSeededAsync(id, connectionString);
            // Events are shared by all tests, so this tenant's event is picked by id; the admin
            // email travels in its Properties.
            Assert.Equal("boss@acme.example", CreatedEvents.Single(e => e.Id == id).Properties["AdminEmail"]);

            Assert.Equal("Acme Ltd", (await service.GetAsync(new EntityDto<Guid> { Id = id })).TenancyName);
            Assert.Equal("Acme Ltd", Assert.Single((await service.GetPageAsync(new GetTenantsInput { Filter = name })).Items).TenancyName);

            // A blank TenancyName is expected to leave the stored value unchanged, while the name
            // is changed.
            await service.UpdateAsync(id, new WeltenexTenantUpdateDto { Name = name + "x", TenancyName = " " });
            var updated = await service.GetAsync(new EntityDto<Guid> { Id = id });
            Assert.Equal((name + "x", "Acme Ltd"), (updated.Name, updated.TenancyName));
            await service.UpdateAsync(id, new WeltenexTenantUpdateDto { Name = name, TenancyName = "Acme Group" });
            Assert.Equal("Acme Group", (await service.GetAsync(new EntityDto<Guid> { Id = id })).TenancyName);

            // The default connection string can be replaced and then removed; after removal the
            // getter returns null.
            await service.UpdateDefaultConnectionStringAsync(id, "Data Source=moved.db");
            Assert.Equal("Data Source=moved.db", await service.GetDefaultConnectionStringAsync(id));
            await service.DeleteDefaultConnectionStringAsync(id);
            Assert.Null(await service.GetDefaultConnectionStringAsync(id));

            await service.DeleteAsync(id);
            // After deletion, filtering by the name finds no tenant.
            Assert.Equal(0, (await service.GetPageAsync(new GetTenantsInput { Filter = name })).TotalCount);
        }

        [Fact]
        public async Task Tenant_app_service_is_the_MireRo_one_and_creates_reads_updates_and_pages()
        {
            // IsType checks the exact type, so a subclass of MireRoTenantAppService would fail
            // here.
            var service = Assert.IsType<MireRoTenantAppService>(Get<ITenantAppService>());
            var name = NewName();
            var id = (await service.CreateAsync(new TenantCreateDto { Name = name })).Id;
            var connectionString = await service.GetDefaultConnectionStringAsync(id);
            Assert.Equal($"Data Source={DbFolder}/saas_{id}.db", connectionString);
            await AssertMigratedAndSeededAsync(id, connectionString);

            var ownConnectionString = $"Data Source={DbFolder}/own_{name}.db";
            var configuration = Get<IConfiguration>();
            var data = configuration["ConnectionStrings:Data"];
            // With ConnectionStrings:Data cleared, a tenant created with its own
            // DbConnectionString is expected to have no Data entry and to use that string as its
            // default. The finally block restores the value because later tests share this
            // configuration.
            configuration["ConnectionStrings:Data"] = null;
            Guid ownId;
            try
            {
                ownId = (await service.CreateAsync(new MireRoTenantCreateDto { Name = NewName(), DbConnectionString = ownConnectionString })).Id;
            }
            finally
            {
                configuration["ConnectionStrings:Data"] = data;
            }
            Assert.DoesNotContain("Data", (await Get<ITenantRepository>().GetAsync(ownId)).ConnectionStrings.Keys);
            Assert.Equal(ownConnectionString, await service.GetDefaultConnectionStringAsync(ownId));
            await AssertMigratedAndSeededAsync(ownId, ownConnectionString);

            Assert.Equal(name, (await service.GetAsync(new EntityDto<Guid> { Id = id })).Name);
            // This UpdateAsync takes the id inside the DTO, unlike the Weltenex service, which
            // takes it as a separate argument.
            await service.UpdateAsync(new WeltenexTenantUpdateDto { Id = id, Name = name + "x" });
            // The old name still matches the filter because the new name only appends x.
            Assert.Equal(name + "x", Assert.Single((await service.GetPageAsync(new GetTenantsInput { Filter = name })).Items).Name);
        }

        [Fact]
        public async Task A_tenant_name_that_another_tenant_has_is_refused_before_anything_is_stored()
        {
            var service = Get<IWeltenexTenantAppService>();
            var taken = await NewTenantAsync();
            var other = await NewTenantAsync();

            // An upper-cased copy of an existing name is also refused, so the name check ignores
            // case.
            await Assert.ThrowsAsync<UserFriendlyException>(() => service.CreateAsync(new WeltenexTenantCreateDto { Name = taken.Name.ToUpperInvariant() }));
            await Assert.ThrowsAsync<UserFriendlyException>(() => Get<ITenantAppService>().CreateAsync(new MireRoTenantCreateDto { Name = taken.Name }));
            await Assert.ThrowsAsync<UserFriendlyException>(() => service.UpdateAsync(other.Id, new WeltenexTenantUpdateDto { Name = taken.Name }));

            // After the three refusals, exactly one tenant still matches the taken name and the
            // other keeps its name, so nothing was stored.
            Assert.Equal(1, (await service.GetPageAsync(new GetTenantsInput { Filter = taken.Name })).TotalCount);
            Assert.Equal(other.Name, (await service.GetAsync(other.Id)).Name);
        }
    }
}
