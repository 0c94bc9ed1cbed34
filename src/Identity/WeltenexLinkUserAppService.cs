/*
 * Links the signed-in user's account with another account, which may be in another tenant, and
 * lists or removes such links. The other account first calls LinkTokenAsync with a purpose string.
 * The current user then passes that account's user id, tenant id, token and the same purpose to
 * LinkUserAsync. LinkUserAsync verifies the token against the other account before linking. Every
 * method builds the current side from CurrentUser.Id and CurrentTenant.Id.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Identity;

namespace Weltenex.Saas.Identity
{
    [Authorize]
    public class WeltenexLinkUserAppService : SaasAppService
    {
        /// <summary>
        /// Resolved lazily on first use rather than injected through the constructor.
        /// </summary>
        protected IdentityLinkUserManager _identityLinkUserManager => LazyServiceProvider.LazyGetRequiredService<IdentityLinkUserManager>();

        /// <summary>
        /// 获取关联用户
        /// </summary>
        /// <returns></returns>
        public virtual async Task<System.Collections.Generic.List<IdentityLinkUser>> GetLinkUsersAsync()
        {
            // `CurrentUser.Id!.Value` throws if the caller has no user id. This relies on
            // `[Authorize]` having admitted only signed-in users.
            return await _identityLinkUserManager.GetListAsync(new IdentityLinkUserInfo(CurrentUser.Id!.Value, CurrentTenant.Id));
        }

        /// <summary>
        /// 关联用户
        /// </summary>
        public virtual async Task LinkUserAsync(Guid userId, Guid tenantId, string token, string tokenPurpose)
        {
            // The token is checked against the target account, so it must have been generated by
            // that account with the same purpose string.
            if (!await _identityLinkUserManager.VerifyLinkTokenAsync(new IdentityLinkUserInfo(userId, tenantId), token, tokenPurpose))
                throw new UserFriendlyException("关联令牌无效！");
            await _identityLinkUserManager.LinkAsync(new IdentityLinkUserInfo(CurrentUser.Id!.Value, CurrentTenant.Id), new IdentityLinkUserInfo(userId, tenantId));
        }

        /// <summary>
        /// 取消关联
        /// </summary>
        public virtual async Task UnLinkUserAsync(Guid userId, Guid tenantId)
        {
            // Unlinking needs no token; any link between the two accounts is removed.
            await _identityLinkUserManager.UnlinkAsync(new IdentityLinkUserInfo(CurrentUser.Id!.Value, CurrentTenant.Id), new IdentityLinkUserInfo(userId, tenantId));
        }

        /// <summary>
        /// 生成令牌
        /// </summary>
        public virtual async Task<string> LinkTokenAsync(string tokenPurpose)
        {
            // The token is issued for the current account and is meant to be handed to the other
            // account for its LinkUserAsync call.
            return await _identityLinkUserManager.GenerateLinkTokenAsync(new IdentityLinkUserInfo(CurrentUser.Id!.Value, CurrentTenant.Id), tokenPurpose);
        }

    }
}
