// Stand-in for WeChat's template-message API (Senparc.Weixin.MP): keeps every message handed to it where it can be read back, and returns a new message id; nothing is sent.
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Senparc.Weixin.MP.AdvancedAPIs.TemplateMessage
{
    public class TemplateDataItem
    {
        public string value { get; set; }

        public string color { get; set; }

        public TemplateDataItem(string value, string color = null)
        {
            this.value = value;
            this.color = color;
        }
    }
}

namespace Senparc.Weixin.MP.AdvancedAPIs
{
    public record SentTemplateMessage(long MsgId, string AppId, string OpenId, string TemplateId, string Url, object Data);

    public static class TemplateApi
    {
        private static long _lastMsgId;

        public static ConcurrentQueue<SentTemplateMessage> Sent { get; } = new();

        public static Task<long> SendTemplateMessageAsync(string appId, string openId, string templateId, string url, object data)
        {
            var msgId = Interlocked.Increment(ref _lastMsgId);
            Sent.Enqueue(new SentTemplateMessage(msgId, appId, openId, templateId, url, data));
            return Task.FromResult(msgId);
        }
    }
}
