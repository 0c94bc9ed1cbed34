/*
 * Sends one user a WeChat audit-notification template message that links to a URL given by the
 * caller and is filled with fixed sample values.
 */
using System;
using System.Threading.Tasks;
using Weltenex.Saas.Share;
using Volo.Abp.Application.Services;
using Volo.Abp.MultiTenancy;

namespace Weltenex.Saas.Wechat
{
    public class WechatMsgAppService : SaasAppService
    {
        /// <summary>
        /// Resolved lazily from ABP's service provider on first use, so the constructor takes no
        /// dependencies.
        /// </summary>
        protected IWechatMsgManager _wechatMsgManager => LazyServiceProvider.LazyGetRequiredService<IWechatMsgManager>();

        public WechatMsgAppService() { }
        public virtual async Task SenWechatMsgAsync(Guid userId, string url)
        {
            
            // Three template fields get constant sample text in one colour, while userId and url
            // pass through unchanged.
            await _wechatMsgManager.SendTemplateMsgAsync(userId, url, new AuditNotificationTemplateData()
            {
                character_string2 = new Senparc.Weixin.MP.AdvancedAPIs.TemplateMessage.TemplateDataItem("billno-01-01", "#173177"),
                thing3 = new Senparc.Weixin.MP.AdvancedAPIs.TemplateMessage.TemplateDataItem("demo", "#173177"),

                thing5 = new Senparc.Weixin.MP.AdvancedAPIs.TemplateMessage.TemplateDataItem("demo-user", "#173177")
            });
        }
    }
}
