using System;
using System.Threading.Tasks;

namespace Weltenex.Saas.Share
{
    public interface IWechatMsgManager
    {
        /// <summary>
        /// Sends the user the audit template message; the user needs a WeChat OpenId.
        /// </summary>
        Task SendTemplateMsgAsync(Guid userId, string url, AuditNotificationTemplateData data);
    }
}
