/*
 * Exercises the identity services inside a freshly created tenant per test, so counts and listings
 * see only that test's data. User paging and filters are checked through two user services, and
 * reading, paging, updating and deleting roles through two role services. Profile updates are
 * checked against a setting read from configuration, and user linking against tokens. Users are
 * seeded straight through the repository by AddUserAsync.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Weltenex.Saas.Account;
using Weltenex.Saas.Identity;
using Volo.Abp;
using Volo.Abp.Account;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Identity;
using Volo.Abp.Identity.Settings;
using Xunit;

namespace Weltenex.Saas.Tests
{
    public class IdentityTests : SaasTestBase
    {
        private static async Task<IdentityUser> AddUserAsync(string userName, Action<IdentityUser> change = null)
        {
            var user = new IdentityUser { UserName = userName, Email = userName + "@example.com", Name = "Name " + userName };
            change?.Invoke(user);
            return await Get<IIdentityUserRepository>().InsertAsync(user);
        }

        [Fact]
        public async Task Both_user_services_page_with_filters_and_the_user_service_reads_updates_and_deletes()
        {
            using var tenant = InTenant((await NewTenantAsync()).Id);
            var role = await Get<IIdentityRoleRepository>().InsertAsync(new IdentityRole { Name = "auditor" });
            await AddUserAsync("member1", u => u.RoleIds.Add(role.Id));
            await AddUserAsync("member2", u => u.LockoutEnd = DateTimeOffset.UtcNow.AddDays(1));
            var member3 = await AddUserAsync("member3", u => u.IsActive = false);

            var users = Get<IIdentityUserAppService>();
            // The same assertions run against both user services. The second reaches GetPagedAsync
            // by casting the standard IIdentityUserAppService, so that registration must resolve
            // to a type implementing IMireRoIdentityUserAppService.
            await AssertPagedAsync(Get<IWeltenexIdentityUserAppService>().GetPagedAsync, role.Id);
            await AssertPagedAsync(((IMireRoIdentityUserAppService)users).GetPagedAsync, role.Id);

            await users.UpdateRolesAsync(member3.Id, new IdentityUserUpdateRolesDto { RoleNames = new[] { "auditor" } });
            Assert.Equal("auditor", Assert.Single((await users.GetRolesAsync(member3.Id)).Items).Name);
            await users.UpdateAsync(member3.Id, new IdentityUserUpdateDto { UserName = "member3b", Email = "m3@example.com", Name = "Three" });
            var updated = await users.GetAsync(member3.Id);
            // member3 was inserted inactive, so the expected true means the update also
            // reactivates it.
            Assert.Equal(("member3b", "m3@example.com", true), (updated.UserName, updated.Email, updated.IsActive));
            await users.DeleteAsync(member3.Id);
            // Any exception type is accepted, as the test only requires that the deleted user can
            // no longer be read.
            await Assert.ThrowsAnyAsync<Exception>(() => users.GetAsync(member3.Id));
        }

        private static async Task AssertPagedAsync(Func<WeltenexGetIdentityUsersInputDto, Task<PagedResultDto<IdentityUserDto>>> paged, Guid roleId)
        {
            // Filter "member" matches all three users in name order. SkipCount 1 with
            // MaxResultCount 2 drops member1 and yields member2 and member3, while TotalCount
            // still counts all 3.
            var page = await paged(new WeltenexGetIdentityUsersInputDto { Filter = "member", MaxResultCount = 2, SkipCount = 1 });
            Assert.Equal(3, page.TotalCount);
            Assert.Equal(new[] { "member2", "member3" }, page.Items.Select(u => u.UserName));
            // A whitespace UserName is expected to be ignored rather than match nobody, leaving
            // only the role filter, which member1 alone satisfies.
            Assert.Equal("member1", Assert.Single((await paged(new WeltenexGetIdentityUsersInputDto { RoleId = roleId, UserName = " " })).Items).UserName);
            // member2 counts as locked out because its LockoutEnd lies a day ahead.
            Assert.Equal("member2", Assert.Single((await paged(new WeltenexGetIdentityUsersInputDto { IsLockedOut = true })).Items).UserName);
            Assert.Equal("member3", Assert.Single((await paged(new WeltenexGetIdentityUsersInputDto { NotActive = true })).Items).UserName);
            // Four is one more user than this test inserts, so the tenant holds a non-external
            // user created elsewhere.
            Assert.Equal(4, (await paged(new WeltenexGetIdentityUsersInputDto { IsExternal = false })).TotalCount);
        }

        [Fact]
        public async Task Both_role_services_read_page_list_update_and_delete()
        {
            using var tenant = InTenant((await NewTenantAsync()).Id);
            var repository = Get<IIdentityRoleRepository>();
            // Each pass inserts its own two roles and ends by deleting every role, so the second
            // service starts from an empty tenant.
            foreach (var service in new IIdentityRoleAppService[] { Get<IWeltenexIdentityRoleAppService>(), Get<IIdentityRoleAppService>() })
            {
                var role = await repository.InsertAsync(new IdentityRole { Name = "b-role" });
                await repository.InsertAsync(new IdentityRole { Name = "a-role" });

                Assert.Equal(new[] { "a-role", "b-role" }, (await service.GetAllListAsync()).Items.Select(r => r.Name).OrderBy(n => n));
                var page = await service.GetListAsync(new GetIdentityRolesInput { Filter = "role", MaxResultCount = 1 });
                // Only one item fits the page and it is a-role, so the list is sorted by name,
                // while TotalCount 2 still counts both.
                Assert.Equal((2L, "a-role"), (page.TotalCount, Assert.Single(page.Items).Name));

                await service.UpdateAsync(role.Id, new IdentityRoleUpdateDto { Name = "c-role", IsDefault = true });
                Assert.Equal(("c-role", true), ((await service.GetAsync(role.Id)).Name, (await service.GetAsync(role.Id)).IsDefault));

                foreach (var item in (await service.GetAllListAsync()).Items)
                {
                    await service.DeleteAsync(item.Id);
                }
                Assert.Empty((await service.GetAllListAsync()).Items);
            }
            // The standard interface must resolve to MireRoIdentityRoleAppService, so the second
            // pass above exercised that type.
            Assert.IsType<MireRoIdentityRoleAppService>(Get<IIdentityRoleAppService>());
        }

        [Fact]
        public async Task Profile_update_changes_the_signed_in_user_where_settings_allow()
        {
            using var tenant = InTenant((await NewTenantAsync()).Id);
            var user = await AddUserAsync("profiled");
            await AddUserAsync("taken");
            var profile = Get<IWeltenexProfileAppService>();
            // Profile updates apply to the signed-in user, so the user is signed in before any
            // UpdateAsync call.
            using var signedIn = SignIn(user.Id);

            var updated = await profile.UpdateAsync(new UpdateProfileDto { UserName = "renamed", Email = "new@example.com", PhoneNumber = "555-0100", Name = "Ann", Surname = "Lee" });
            Assert.Equal(("renamed", "new@example.com", "555-0100", "Ann", "Lee"), (updated.UserName, updated.Email, updated.PhoneNumber, updated.Name, updated.Surname));

            // "TAKEN" differs from the existing "taken" only in case, so user-name clashes are
            // expected to be detected case-insensitively.
            await Assert.ThrowsAsync<UserFriendlyException>(() => profile.UpdateAsync(new UpdateProfileDto { UserName = "TAKEN" }));

            var configuration = Get<IConfiguration>();
            // With user-name updates disabled, the requested name is ignored and "renamed" stays,
            // while Name still changes. The finally block restores "true" so the shared
            // configuration does not leak into other tests.
            configuration["Settings:" + IdentitySettingNames.User.IsUserNameUpdateEnabled] = "false";
            try
            {
                updated = await profile.UpdateAsync(new UpdateProfileDto { UserName = "ignored", Name = "Bea" });
                Assert.Equal(("renamed", "Bea"), (updated.UserName, updated.Name));
            }
            finally
            {
                configuration["Settings:" + IdentitySettingNames.User.IsUserNameUpdateEnabled] = "true";
            }
        }

        [Fact]
        public async Task Linked_users_are_listed_linked_unlinked_and_get_a_link_token()
        {
            var tenantId = (await NewTenantAsync()).Id;
            var user = Guid.NewGuid();
            var target = Guid.NewGuid();
            var service = Get<WeltenexLinkUserAppService>();
            using var tenant = InTenant(tenantId);
            string token;
            // The token is issued while signed in as the target, and two requests must give
            // different tokens.
            using (SignIn(target))
            {
                token = await service.LinkTokenAsync("Link");
                Assert.NotEqual(token, await service.LinkTokenAsync("Link"));
            }
            using var signedIn = SignIn(user);

            // A token issued to the signed-in source user rather than to the target is rejected.
            await Assert.ThrowsAsync<UserFriendlyException>(async () => await service.LinkUserAsync(target, tenantId, await service.LinkTokenAsync("Link"), "Link"));
            await service.LinkUserAsync(target, tenantId, token, "Link");
            // Linking the same pair a second time must not add a second link, as the single-item
            // assertion below requires.
            await service.LinkUserAsync(target, tenantId, token, "Link");
            var link = Assert.Single(await service.GetLinkUsersAsync());
            Assert.Equal((user, target, tenantId), (link.SourceUserId, link.TargetUserId, link.TargetTenantId));

            // Unlinking by target and tenant removes the link, leaving the list empty.
            await service.UnLinkUserAsync(target, tenantId);
            Assert.Empty(await service.GetLinkUsersAsync());
        }
    }
}
