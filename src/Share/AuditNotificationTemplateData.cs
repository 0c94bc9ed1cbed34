using Senparc.Weixin.MP.AdvancedAPIs.TemplateMessage;

namespace Weltenex.Saas.Share
{
    /// <summary>
    /// The fields of the WeChat audit template message.
    /// </summary>
    public class AuditNotificationTemplateData
    {
        public TemplateDataItem character_string2 { get; set; }

        public TemplateDataItem thing3 { get; set; }

        public TemplateDataItem thing5 { get; set; }
    }
}
