/*
 * Sends a fixed test notification to a chosen user and pages the signed-in user's stored
 * notifications. Sending goes through the notification manager, and reading goes straight to the
 * notification repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp.Application.Dtos;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.PermissionManagement;

namespace Weltenex.Saas.UserNotifications
{
    [Authorize]
    public class UserNotificationAppService : SaasAppService, IUserNotificationAppService, ITransientDependency
    {
        /// <summary>
        /// The repository and manager are resolved lazily on first use.
        /// </summary>
        protected IRepository<UserNotifyItem, Guid> _repository => LazyServiceProvider.LazyGetRequiredService<IRepository<UserNotifyItem, Guid>>();


        protected IUserNotificationManager _userNotificationManager => LazyServiceProvider.LazyGetRequiredService<IUserNotificationManager>();

        /// <summary>
        /// 测试
        /// </summary>
        /// <param name="targetUserId"></param>
        /// <param name="targetTenantId"></param>
        public virtual async Task SentNotificationAsync(Guid targetUserId, Guid? targetTenantId)
        {
            // The "yyyyMMddHHmmss" format gives a 14-digit local timestamp, so two sends within
            // the same second share one BillNo.
            AuditNotificationMsg message = new AuditNotificationMsg
            {
                BillNo = DateTime.Now.ToString("yyyyMMddHHmmss"),
                BillName = "tester_order",
                Salesman = "tester"
            };

            // The strings are passed to the manager unchanged, including the "{{Id}}" placeholder
            // in the path.
            SendUserNotificationDo notification = new SendUserNotificationDo(targetUserId, targetTenantId, message,
                "send","Test", "testerwechat_test", "pages/index/messageJump?id={{Id}}");

            await _userNotificationManager.SendUserNotificationAsync(notification);
        }

        /// <summary>
        /// 通知分页查询
        /// </summary>
        public virtual async Task<PagedResultDto<UserNotifyItemDto>> GetPagedAsync(UserNotificationGetPagedRequestDto input)
        {
            // Only rows whose UserId equals the caller's id are returned.
            var query = (await _repository.GetQueryableAsync()).Where(x => x.UserId == CurrentUser.Id);
            // The count is taken before paging, so TotalCount covers every matching row, not just
            // this page.
            var count = query.LongCount();
            // Sorting is a dynamic LINQ string, so it must name properties of UserNotifyItem; an
            // unknown name throws. SkipCount 20 with MaxResultCount 10 returns rows 21 to 30.
            // Without sorting, row order is whatever the store returns.
            var items = (input.Sorting.IsNullOrWhiteSpace() ? query : query.OrderBy(input.Sorting)).PageBy(input.SkipCount, input.MaxResultCount).ToList();
            return  new PagedResultDto<UserNotifyItemDto>(count, ObjectMapper.Map<List<UserNotifyItem>, List<UserNotifyItemDto>>(items));
        }


    }
}
