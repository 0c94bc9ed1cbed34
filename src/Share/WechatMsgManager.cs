using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Senparc.Weixin.MP.AdvancedAPIs;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Identity;

namespace Weltenex.Saas.Share
{
    /// <summary>
    /// Sends the audit template message with the app id and template id of configuration Wechat to the user's OpenId
    /// (the user's extra property OpenId).
    /// </summary>
    public class WechatMsgManager : IWechatMsgManager, ITransientDependency
    {
        private readonly IdentityUserManager _userManager;
        private readonly IConfiguration _configuration;

        public WechatMsgManager(IdentityUserManager userManager, IConfiguration configuration)
        {
            _userManager = userManager;
            _configuration = configuration;
        }

        public async Task SendTemplateMsgAsync(Guid userId, string url, AuditNotificationTemplateData data)
        {
            var user = await _userManager.GetByIdAsync(userId);
            if (user.ExtraProperties.GetValueOrDefault("OpenId") is not string openId || openId.IsNullOrWhiteSpace())
            {
                throw new UserFriendlyException("该用户未绑定微信，无法发送消息！");
            }
            await TemplateApi.SendTemplateMessageAsync(_configuration["Wechat:AppId"], openId, _configuration["Wechat:AuditTemplateId"], url, data);
        }
    }
}
