using System;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace Weltenex.Saas.UserNotifications
{
    /// <summary>
    /// The message of an audit notification.
    /// </summary>
    public class AuditNotificationMsg
    {
        public string BillNo { get; set; }

        public string BillName { get; set; }

        public string Salesman { get; set; }
    }

    /// <summary>
    /// A notification to send to one user of a tenant.
    /// </summary>
    public class SendUserNotificationDo
    {
        public Guid TargetUserId { get; }

        public Guid? TargetTenantId { get; }

        public object Message { get; }

        public string NotifyType { get; }

        public string Title { get; }

        public string WechatTemplateId { get; }

        /// <summary>
        /// The mini-program page to open; {{Id}} is filled with the stored item's Id.
        /// </summary>
        public string MiniProgramPage { get; }

        public SendUserNotificationDo(Guid targetUserId, Guid? targetTenantId, object message, string notifyType, string title, string wechatTemplateId, string miniProgramPage)
        {
            TargetUserId = targetUserId;
            TargetTenantId = targetTenantId;
            Message = message;
            NotifyType = notifyType;
            Title = title;
            WechatTemplateId = wechatTemplateId;
            MiniProgramPage = miniProgramPage;
        }
    }

    /// <summary>
    /// A notification kept for its user in the user's tenant.
    /// </summary>
    public class UserNotifyItem : AggregateRoot<Guid>, IMultiTenant
    {
        public Guid? TenantId { get; set; }

        public Guid UserId { get; set; }

        /// <summary>
        /// The message as JSON.
        /// </summary>
        public string Message { get; set; }

        public string NotifyType { get; set; }

        public string Title { get; set; }

        public string WechatTemplateId { get; set; }

        public string MiniProgramPage { get; set; }

        public DateTime CreationTime { get; set; }
    }

    public class UserNotifyItemDto : EntityDto<Guid>
    {
        public Guid UserId { get; set; }

        public string Message { get; set; }

        public string NotifyType { get; set; }

        public string Title { get; set; }

        public string WechatTemplateId { get; set; }

        public string MiniProgramPage { get; set; }

        public DateTime CreationTime { get; set; }
    }

    public class UserNotificationGetPagedRequestDto : PagedAndSortedResultRequestDto
    {
    }
}
