/*
 * Checks user notifications and WeChat template messages against the shared test application. The
 * first test sends a test notification for a new tenant and pages it three times: inside the
 * tenant with nobody signed in, signed in as the recipient, and back at the host. The second test
 * stores a user with an OpenId in its extra properties and sends an audit message. It then reads
 * the last call recorded by TemplateApi to check the app id, recipient, template, link and three
 * data fields. A user without an OpenId must raise UserFriendlyException.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Senparc.Weixin.MP.AdvancedAPIs;
using Weltenex.Saas.Share;
using Weltenex.Saas.UserNotifications;
using Weltenex.Saas.Wechat;
using Volo.Abp;
using Volo.Abp.Identity;
using Xunit;

namespace Weltenex.Saas.Tests
{
    public class NotificationTests : SaasTestBase
    {
        [Fact]
        public async Task The_test_notification_is_paged_in_its_tenant_with_its_page_filled_and_not_at_the_host()
        {
            var tenantId = (await NewTenantAsync()).Id;
            var userId = Guid.NewGuid();
            var service = Get<IUserNotificationAppService>();
            await service.SentNotificationAsync(userId, tenantId);

            using (InTenant(tenantId))
            {
                // The test expects an empty page here because no user is signed in yet, so paging
                // must be filtered by the current user as well as the tenant.
                Assert.Empty((await service.GetPagedAsync(new UserNotificationGetPagedRequestDto())).Items);
                using var signedIn = SignIn(userId);
                var item = Assert.Single((await service.GetPagedAsync(new UserNotificationGetPagedRequestDto())).Items);
                // The page link embeds the notification's own id, so the expected value is built
                // from the returned item.
                Assert.Equal((userId, $"pages/index/messageJump?id={item.Id}", "testerwechat_test"), (item.UserId, item.MiniProgramPage, item.WechatTemplateId));
                Assert.Contains("\"BillName\":\"tester_order\"", item.Message);
            }
            // Outside the using block the tenant is back to the host and the user is signed out,
            // and the notification must not appear in host paging.
            Assert.DoesNotContain((await service.GetPagedAsync(new UserNotificationGetPagedRequestDto())).Items, i => i.UserId == userId);
        }

        [Fact]
        public async Task The_audit_template_message_goes_to_the_users_OpenId_and_a_user_without_one_is_refused()
        {
            using var tenant = InTenant((await NewTenantAsync()).Id);
            var repository = Get<IIdentityUserRepository>();
            // The OpenId is placed in the user's extra properties under the key OpenId.
            var user = await repository.InsertAsync(new IdentityUser { UserName = "wx", ExtraProperties = { ["OpenId"] = "openid-1" } });
            var service = Get<WechatMsgAppService>();

            await service.SenWechatMsgAsync(user.Id, "https://example.com/bill/1");
            // Only the last recorded send is checked, since other tests in the same application
            // may add entries to the shared list.
            var sent = TemplateApi.Sent.Last();
            var data = Assert.IsType<AuditNotificationTemplateData>(sent.Data);
            var configuration = Get<IConfiguration>();
            Assert.Equal((configuration["Wechat:AppId"], "openid-1", configuration["Wechat:AuditTemplateId"], "https://example.com/bill/1"), (sent.AppId, sent.OpenId, sent.TemplateId, sent.Url));
            Assert.Equal(("billno-01-01", "demo", "demo-user"), (data.character_string2.value, data.thing3.value, data.thing5.value));

            var plain = await repository.InsertAsync(new IdentityUser { UserName = "plain" });
            await Assert.ThrowsAsync<UserFriendlyException>(() => service.SenWechatMsgAsync(plain.Id, "https://example.com/bill/2"));
        }
    }
}
